/*
 * Codes for a triangle feature: one of three vertices, one of three edges, the face, or undefined.
 */
using UnityEngine;
using UnityEngine.Rendering;

public enum FeatureCode
{
    FC_VERTEX0,
    FC_VERTEX1,
    FC_VERTEX2,
    FC_EDGE01,
    FC_EDGE12,
    FC_EDGE20,
    FC_FACE,
    FC_UNDEFINED
};
