/*
 * Data for collision faces: a serializable struct with three vertex indices, an index, min and max
 * vectors, a state, a normal and distance, and three bone indices, plus enums for collider shape
 * and axis.
 */
using System;
using UnityEngine;

public enum ColliderState
{
    NotDoing,
    Done,
    Collidered
}

[Serializable]
public struct CollisionFace
{
    public int mIndexA;
    public int mIndexB;
    public int mIndexC;
    public int mIdx;
    public Vector3 mMin;
    public Vector3 mMax;
    public ColliderState mState;

    public Vector3 mNormal;
    public float mDist;

    public int mBoneIdxA;
    public int mBoneIdxB;
    public int mBoneIdxC;
}

public enum CollisionType
{
    SPHERE,
    CAPSULE
}

public enum CollisionDirection
{
    X,
    Y,
    Z,
}
