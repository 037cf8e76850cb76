using System;
using UnityEngine;

public class MathUtils
{
    private static float ZERO_TOLERANCE = 1e-06f;
    private static float ZERO_TOLERANCE_SQUARE = 1e-12f;

    public static Vector3 GetClosestPoint2Triangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c, ref FeatureCode code, ref float s, ref float t)
    {
        Vector3 lhs = b - a;
        Vector3 rhs = c - a;
        Vector3 lhs2 = p - a;
        float num = Vector3.Dot(lhs, lhs2);
        float num2 = Vector3.Dot(rhs, lhs2);
        if (num <= 0f && num2 <= 0f)
        {
            s = 0f;
            t = 0f;
            code = FeatureCode.FC_VERTEX0;
            return a;
        }
        Vector3 rhs2 = p - b;
        float num3 = Vector3.Dot(lhs, rhs2);
        float num4 = Vector3.Dot(rhs, rhs2);
        if (num3 >= 0f && num4 <= num3)
        {
            s = 1f;
            t = 0f;
            code = FeatureCode.FC_VERTEX1;
            return b;
        }
        float num5 = num * num4 - num3 * num2;
        if (num5 <= 0f && num >= 0f && num3 <= 0f)
        {
            float num6 = num / (num - num3);
            s = num6;
            t = 0f;
            code = FeatureCode.FC_EDGE01;
            return a + num6 * lhs;
        }
        Vector3 rhs3 = p - c;
        float num7 = Vector3.Dot(lhs, rhs3);
        float num8 = Vector3.Dot(rhs, rhs3);
        if (num8 >= 0f && num7 <= num8)
        {
            s = 0f;
            t = 1f;
            code = FeatureCode.FC_VERTEX2;
            return c;
        }
        float num9 = num7 * num2 - num * num8;
        if (num9 <= 0f && num2 >= 0f && num8 <= 0f)
        {
            float num10 = num2 / (num2 - num8);
            s = 0f;
            t = num10;
            code = FeatureCode.FC_EDGE20;
            return a + num10 * rhs;
        }
        float num11 = num3 * num8 - num7 * num4;
        if (num11 <= 0f && num4 - num3 >= 0f && num7 - num8 >= 0f)
        {
            float num12 = (num4 - num3) / (num4 - num3 + num7 - num8);
            s = 1f - num12;
            t = num12;
            code = FeatureCode.FC_EDGE12;
            return b + num12 * (c - b);
        }
        float num13 = 1f / (num11 + num9 + num5);
        float num14 = num9 * num13;
        float num15 = num5 * num13;
        s = num14;
        t = num15;
        code = FeatureCode.FC_FACE;
        return a + lhs * num14 + rhs * num15;
    }

    public static bool IsInTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
    {
        Vector3 rhs = p - a;
        Vector3 rhs2 = p - b;
        Vector3 rhs3 = p - c;
        Vector3 lhs = Vector3.Cross(rhs, rhs2);
        Vector3 lhs2 = Vector3.Cross(rhs2, rhs3);
        Vector3 lhs3 = Vector3.Cross(rhs3, rhs);
        return (lhs.z >= 0f && lhs2.z >= 0f && lhs3.z >= 0f) || (lhs.z <= 0f && lhs2.z <= 0f && lhs3.z <= 0f);
    }

    public static float GetClosestPoint2TriangleSquared(Vector3 p, Vector3 triangleOrigin, Vector3 triangleEdge0, Vector3 triangleEdge1, ref FeatureCode code, ref float s, ref float t)
    {
        Vector3 b = triangleEdge0 + triangleOrigin;
        Vector3 b2 = triangleEdge1 + triangleOrigin;
        Vector3 closestPoint2Triangle = GetClosestPoint2Triangle(p, triangleOrigin, b, b2, ref code, ref s, ref t);
        return (closestPoint2Triangle - p).sqrMagnitude;
    }

    public static float GetDistanceOfSegment2SegmentSquared2(Vector3 origin0, Vector3 dir0, float extent0, Vector3 origin1, Vector3 dir1, float extent1, ref float u, ref float v)
    {
        Vector3 lhs = origin0 - origin1;
        float num = -Vector3.Dot(dir0, dir1);
        float num2 = Vector3.Dot(lhs, dir0);
        float num3 = -Vector3.Dot(lhs, dir1);
        float sqrMagnitude = lhs.sqrMagnitude;
        float num4 = Mathf.Abs(1f - num * num);
        float num5;
        float num6;
        float num7;
        if (num4 >= ZERO_TOLERANCE)
        {
            num5 = num * num3 - num2;
            num6 = num * num2 - num3;
            float num8 = extent0 * num4;
            float num9 = extent1 * num4;
            if (num5 >= -num8)
            {
                if (num5 <= num8)
                {
                    if (num6 >= -num9)
                    {
                        if (num6 <= num9)
                        {
                            float num10 = 1f / num4;
                            num5 *= num10;
                            num6 *= num10;
                            num7 = num5 * (num5 + num * num6 + 2f * num2) + num6 * (num * num5 + num6 + 2f * num3) + sqrMagnitude;
                        }
                        else
                        {
                            num6 = extent1;
                            float num11 = -(num * num6 + num2);
                            if (num11 < -extent0)
                            {
                                num5 = -extent0;
                                num7 = num5 * (num5 - 2f * num11) + num6 * (num6 + 2f * num3) + sqrMagnitude;
                            }
                            else if (num11 <= extent0)
                            {
                                num5 = num11;
                                num7 = -num5 * num5 + num6 * (num6 + 2f * num3) + sqrMagnitude;
                            }
                            else
                            {
                                num5 = extent0;
                                num7 = num5 * (num5 - 2f * num11) + num6 * (num6 + 2f * num3) + sqrMagnitude;
                            }
                        }
                    }
                    else
                    {
                        num6 = -extent1;
                        float num11 = -(num * num6 + num2);
                        if (num11 < -extent0)
                        {
                            num5 = -extent0;
                            num7 = num5 * (num5 - 2f * num11) + num6 * (num6 + 2f * num3) + sqrMagnitude;
                        }
                        else if (num11 <= extent0)
                        {
                            num5 = num11;
                            num7 = -num5 * num5 + num6 * (num6 + 2f * num3) + sqrMagnitude;
                        }
                        else
                        {
                            num5 = extent0;
                            num7 = num5 * (num5 - 2f * num11) + num6 * (num6 + 2f * num3) + sqrMagnitude;
                        }
                    }
                }
                else if (num6 >= -num9)
                {
                    if (num6 <= num9)
                    {
                        num5 = extent0;
                        float num12 = -(num * num5 + num3);
                        if (num12 < -extent1)
                        {
                            num6 = -extent1;
                            num7 = num6 * (num6 - 2f * num12) + num5 * (num5 + 2f * num2) + sqrMagnitude;
                        }
                        else if (num12 <= extent1)
                        {
                            num6 = num12;
                            num7 = -num6 * num6 + num5 * (num5 + 2f * num2) + sqrMagnitude;
                        }
                        else
                        {
                            num6 = extent1;
                            num7 = num6 * (num6 - 2f * num12) + num5 * (num5 + 2f * num2) + sqrMagnitude;
                        }
                    }
                    else
                    {
                        num6 = extent1;
                        float num11 = -(num * num6 + num2);
                        if (num11 < -extent0)
                        {
                            num5 = -extent0;
                            num7 = num5 * (num5 - 2f * num11) + num6 * (num6 + 2f * num3) + sqrMagnitude;
                        }
                        else if (num11 <= extent0)
                        {
                            num5 = num11;
                            num7 = -num5 * num5 + num6 * (num6 + 2f * num3) + sqrMagnitude;
                        }
                        else
                        {
                            num5 = extent0;
                            float num12 = -(num * num5 + num3);
                            if (num12 < -extent1)
                            {
                                num6 = -extent1;
                                num7 = num6 * (num6 - 2f * num12) + num5 * (num5 + 2f * num2) + sqrMagnitude;
                            }
                            else if (num12 <= extent1)
                            {
                                num6 = num12;
                                num7 = -num6 * num6 + num5 * (num5 + 2f * num2) + sqrMagnitude;
                            }
                            else
                            {
                                num6 = extent1;
                                num7 = num6 * (num6 - 2f * num12) + num5 * (num5 + 2f * num2) + sqrMagnitude;
                            }
                        }
                    }
                }
                else
                {
                    num6 = -extent1;
                    float num11 = -(num * num6 + num2);
                    if (num11 < -extent0)
                    {
                        num5 = -extent0;
                        num7 = num5 * (num5 - 2f * num11) + num6 * (num6 + 2f * num3) + sqrMagnitude;
                    }
                    else if (num11 <= extent0)
                    {
                        num5 = num11;
                        num7 = -num5 * num5 + num6 * (num6 + 2f * num3) + sqrMagnitude;
                    }
                    else
                    {
                        num5 = extent0;
                        float num12 = -(num * num5 + num3);
                        if (num12 > extent1)
                        {
                            num6 = extent1;
                            num7 = num6 * (num6 - 2f * num12) + num5 * (num5 + 2f * num2) + sqrMagnitude;
                        }
                        else if (num12 >= -extent1)
                        {
                            num6 = num12;
                            num7 = -num6 * num6 + num5 * (num5 + 2f * num2) + sqrMagnitude;
                        }
                        else
                        {
                            num6 = -extent1;
                            num7 = num6 * (num6 - 2f * num12) + num5 * (num5 + 2f * num2) + sqrMagnitude;
                        }
                    }
                }
            }
            else if (num6 >= -num9)
            {
                if (num6 <= num9)
                {
                    num5 = -extent0;
                    float num12 = -(num * num5 + num3);
                    if (num12 < -extent1)
                    {
                        num6 = -extent1;
                        num7 = num6 * (num6 - 2f * num12) + num5 * (num5 + 2f * num2) + sqrMagnitude;
                    }
                    else if (num12 <= extent1)
                    {
                        num6 = num12;
                        num7 = -num6 * num6 + num5 * (num5 + 2f * num2) + sqrMagnitude;
                    }
                    else
                    {
                        num6 = extent1;
                        num7 = num6 * (num6 - 2f * num12) + num5 * (num5 + 2f * num2) + sqrMagnitude;
                    }
                }
                else
                {
                    num6 = extent1;
                    float num11 = -(num * num6 + num2);
                    if (num11 > extent0)
                    {
                        num5 = extent0;
                        num7 = num5 * (num5 - 2f * num11) + num6 * (num6 + 2f * num3) + sqrMagnitude;
                    }
                    else if (num11 >= -extent0)
                    {
                        num5 = num11;
                        num7 = -num5 * num5 + num6 * (num6 + 2f * num3) + sqrMagnitude;
                    }
                    else
                    {
                        num5 = -extent0;
                        float num12 = -(num * num5 + num3);
                        if (num12 < -extent1)
                        {
                            num6 = -extent1;
                            num7 = num6 * (num6 - 2f * num12) + num5 * (num5 + 2f * num2) + sqrMagnitude;
                        }
                        else if (num12 <= extent1)
                        {
                            num6 = num12;
                            num7 = -num6 * num6 + num5 * (num5 + 2f * num2) + sqrMagnitude;
                        }
                        else
                        {
                            num6 = extent1;
                            num7 = num6 * (num6 - 2f * num12) + num5 * (num5 + 2f * num2) + sqrMagnitude;
                        }
                    }
                }
            }
            else
            {
                num6 = -extent1;
                float num11 = -(num * num6 + num2);
                if (num11 > extent0)
                {
                    num5 = extent0;
                    num7 = num5 * (num5 - 2f * num11) + num6 * (num6 + 2f * num3) + sqrMagnitude;
                }
                else if (num11 >= -extent0)
                {
                    num5 = num11;
                    num7 = -num5 * num5 + num6 * (num6 + 2f * num3) + sqrMagnitude;
                }
                else
                {
                    num5 = -extent0;
                    float num12 = -(num * num5 + num3);
                    if (num12 < -extent1)
                    {
                        num6 = -extent1;
                        num7 = num6 * (num6 - 2f * num12) + num5 * (num5 + 2f * num2) + sqrMagnitude;
                    }
                    else if (num12 <= extent1)
                    {
                        num6 = num12;
                        num7 = -num6 * num6 + num5 * (num5 + 2f * num2) + sqrMagnitude;
                    }
                    else
                    {
                        num6 = extent1;
                        num7 = num6 * (num6 - 2f * num12) + num5 * (num5 + 2f * num2) + sqrMagnitude;
                    }
                }
            }
        }
        else
        {
            float num13 = extent0 + extent1;
            float num14 = (num > 0f) ? -1f : 1f;
            float num15 = 0.5f * (num2 - num14 * num3);
            float num16 = -num15;
            if (num16 < -num13)
            {
                num16 = -num13;
            }
            else if (num16 > num13)
            {
                num16 = num13;
            }
            num6 = -num14 * num16 * extent1 / num13;
            num5 = num16 + num14 * num6;
            num7 = num16 * (num16 + 2f * num15) + sqrMagnitude;
        }
        u = num5;
        v = num6;
        return Mathf.Max(0f, num7);
    }

    public static float GetDistanceOfSegment2SegmentSquared(Vector3 origin0, Vector3 extent0, Vector3 origin1, Vector3 extent1, ref float u, ref float v)
    {
        Vector3 dir = extent0;
        Vector3 origin2 = origin0 + extent0 * 0.5f;
        float num = extent0.magnitude;
        bool flag = !num.Equals(0f);
        float num2 = 0f;
        if (flag)
        {
            num2 = 1f / num;
            dir *= num2;
            num *= 0.5f;
        }
        Vector3 dir2 = extent1;
        Vector3 origin3 = origin1 + extent1 * 0.5f;
        float num3 = extent1.magnitude;
        bool flag2 = !num3.Equals(0f);
        float num4 = 0f;
        if (flag2)
        {
            num4 = 1f / num3;
            dir2 *= num4;
            num3 *= 0.5f;
        }
        float distanceOfSegment2SegmentSquared = GetDistanceOfSegment2SegmentSquared2(origin2, dir, num, origin3, dir2, num3, ref u, ref v);
        u = (flag ? ((num + u) * num2) : 0f);
        v = (flag2 ? ((num3 + v) * num4) : 0f);
        return distanceOfSegment2SegmentSquared;
    }

    private static void UpdateClosestDistance(float fSqrDist0, float fR0, float fS0, float fT0, ref float fSqrDist, ref float fR, ref float fS, ref float fT)
    {
        if (fSqrDist0 < fSqrDist)
        {
            fSqrDist = fSqrDist0;
            fR = fR0;
            fS = fS0;
            fT = fT0;
        }
    }

    public static float GetSegment2TriangleSquared(Vector3 origin, Vector3 dir, Vector3 p0, Vector3 triEdge0, Vector3 triEdge1, ref Vector3 triNormal, ref float t, ref float u, ref float v)
    {
        FeatureCode code = FeatureCode.FC_UNDEFINED;
        float sqrMagnitude = dir.sqrMagnitude;
        if (sqrMagnitude < ZERO_TOLERANCE_SQUARE)
        {
            t = 0f;
            triNormal = Vector3.Cross(triEdge0, triEdge1);
            return GetClosestPoint2TriangleSquared(origin, p0, triEdge0, triEdge1, ref code, ref u, ref v);
        }
        Vector3 lhs = p0 - origin;
        float num = -Vector3.Dot(dir, triEdge0);
        float num2 = -Vector3.Dot(dir, triEdge1);
        float sqrMagnitude2 = triEdge0.sqrMagnitude;
        float num3 = Vector3.Dot(triEdge0, triEdge1);
        float sqrMagnitude3 = triEdge1.sqrMagnitude;
        float num4 = -Vector3.Dot(lhs, dir);
        float num5 = Vector3.Dot(lhs, triEdge0);
        float num6 = Vector3.Dot(lhs, triEdge1);
        float num7 = sqrMagnitude2 * sqrMagnitude3 - num3 * num3;
        float num8 = num2 * num3 - num * sqrMagnitude3;
        float num9 = num * num3 - num2 * sqrMagnitude2;
        float num10 = sqrMagnitude * num7 + num * num8 + num2 * num9;
        float num19 = 0f;
        float num20 = 0f;
        float num21 = 0f;
        float num22 = 0f;
        float num23 = 0f;
        float num24 = 0f;
        float candidateU = 0f;
        float candidateV = 0f;
        Vector3 vector = Vector3.Cross(triEdge0, triEdge1);
        triNormal = vector;
        float num25 = Vector3.Dot(vector, dir);
        if (num25 * num25 >= 1E-06f * dir.sqrMagnitude * vector.sqrMagnitude)
        {
            float num26 = sqrMagnitude * sqrMagnitude3 - num2 * num2;
            float num27 = num2 * num - sqrMagnitude * num3;
            float num28 = sqrMagnitude * sqrMagnitude2 - num * num;
            float num29 = (num10 == 0f) ? 0f : (1f / num10);
            float num30 = -num4 * num29;
            float num31 = -num5 * num29;
            float num32 = -num6 * num29;
            num19 = num7 * num30 + num8 * num31 + num9 * num32;
            num20 = num8 * num30 + num26 * num31 + num27 * num32;
            num21 = num9 * num30 + num27 * num31 + num28 * num32;
            if (num19 < 0f)
            {
                if (num20 + num21 <= 1f)
                {
                    if (num20 < 0f)
                    {
                        if (num21 < 0f)
                        {
                            num22 = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge1, ref num19, ref num21);
                            num20 = 0f;
                            num23 = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge0, ref num24, ref candidateU);
                            candidateV = 0f;
                            UpdateClosestDistance(num23, num24, candidateU, candidateV, ref num22, ref num19, ref num20, ref num21);
                        }
                        else
                        {
                            num22 = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge1, ref num19, ref num21);
                            num20 = 0f;
                        }
                        num23 = GetClosestPoint2TriangleSquared(origin, p0, triEdge0, triEdge1, ref code, ref candidateU, ref candidateV);
                        num24 = 0f;
                        UpdateClosestDistance(num23, num24, candidateU, candidateV, ref num22, ref num19, ref num20, ref num21);
                    }
                    else if (num21 < 0f)
                    {
                        num22 = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge0, ref num19, ref num20);
                        num21 = 0f;
                        num23 = GetClosestPoint2TriangleSquared(origin, p0, triEdge0, triEdge1, ref code, ref candidateU, ref candidateV);
                        num24 = 0f;
                        UpdateClosestDistance(num23, num24, candidateU, candidateV, ref num22, ref num19, ref num20, ref num21);
                    }
                    else
                    {
                        num22 = GetClosestPoint2TriangleSquared(origin, p0, triEdge0, triEdge1, ref code, ref num20, ref num21);
                        num19 = 0f;
                    }
                }
                else
                {
                    if (num20 < 0f)
                    {
                        num22 = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge1, ref num19, ref num21);
                        num20 = 0f;
                        Vector3 origin2 = p0 + triEdge0;
                        Vector3 extent = triEdge1 - triEdge0;
                        num23 = GetDistanceOfSegment2SegmentSquared(origin, dir, origin2, extent, ref num24, ref candidateV);
                        candidateU = 1f - candidateV;
                        UpdateClosestDistance(num23, num24, candidateU, candidateV, ref num22, ref num19, ref num20, ref num21);
                    }
                    else if (num21 < 0f)
                    {
                        num22 = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge0, ref num19, ref num20);
                        num21 = 0f;
                        Vector3 origin3 = p0 + triEdge0;
                        Vector3 extent2 = triEdge1 - triEdge0;
                        num23 = GetDistanceOfSegment2SegmentSquared(origin, dir, origin3, extent2, ref num24, ref candidateV);
                        candidateU = 1f - candidateV;
                        UpdateClosestDistance(num23, num24, candidateU, candidateV, ref num22, ref num19, ref num20, ref num21);
                    }
                    else
                    {
                        Vector3 origin4 = p0 + triEdge0;
                        Vector3 extent3 = triEdge1 - triEdge0;
                        num22 = GetDistanceOfSegment2SegmentSquared(origin, dir, origin4, extent3, ref num19, ref num21);
                        num20 = 1f - num21;
                    }
                    num23 = GetClosestPoint2TriangleSquared(origin, p0, triEdge0, triEdge1, ref code, ref candidateU, ref candidateV);
                    num24 = 0f;
                    UpdateClosestDistance(num23, num24, candidateU, candidateV, ref num22, ref num19, ref num20, ref num21);
                }
            }
            else if (num19 <= 1f)
            {
                if (num20 + num21 <= 1f)
                {
                    if (num20 < 0f)
                    {
                        if (num21 < 0f)
                        {
                            num22 = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge1, ref num19, ref num21);
                            num20 = 0f;
                            num23 = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge0, ref num24, ref candidateU);
                            candidateV = 0f;
                            UpdateClosestDistance(num23, num24, candidateU, candidateV, ref num22, ref num19, ref num20, ref num21);
                        }
                        else
                        {
                            num22 = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge1, ref num19, ref num21);
                            num20 = 0f;
                        }
                    }
                    else if (num21 < 0f)
                    {
                        num22 = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge0, ref num19, ref num20);
                        num21 = 0f;
                    }
                    else
                    {
                        num22 = num19 * (sqrMagnitude * num19 + num * num20 + num2 * num21 + 2f * num4) + num20 * (num * num19 + sqrMagnitude2 * num20 + num3 * num21 + 2f * num5) + num21 * (num2 * num19 + num3 * num20 + sqrMagnitude3 * num21 + 2f * num6) + lhs.sqrMagnitude;
                    }
                }
                else if (num20 < 0f)
                {
                    num22 = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge1, ref num19, ref num21);
                    num20 = 0f;
                    Vector3 origin5 = p0 + triEdge0;
                    Vector3 extent4 = triEdge1 - triEdge0;
                    num23 = GetDistanceOfSegment2SegmentSquared(origin, dir, origin5, extent4, ref num24, ref candidateV);
                    candidateU = 1f - candidateV;
                    UpdateClosestDistance(num23, num24, candidateU, candidateV, ref num22, ref num19, ref num20, ref num21);
                }
                else if (num21 < 0f)
                {
                    num22 = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge0, ref num19, ref num20);
                    num21 = 0f;
                    Vector3 origin6 = p0 + triEdge0;
                    Vector3 extent5 = triEdge1 - triEdge0;
                    num23 = GetDistanceOfSegment2SegmentSquared(origin, dir, origin6, extent5, ref num24, ref candidateV);
                    candidateU = 1f - candidateV;
                    UpdateClosestDistance(num23, num24, candidateU, candidateV, ref num22, ref num19, ref num20, ref num21);
                }
                else
                {
                    Vector3 origin7 = p0 + triEdge0;
                    Vector3 extent6 = triEdge1 - triEdge0;
                    num22 = GetDistanceOfSegment2SegmentSquared(origin, dir, origin7, extent6, ref num19, ref num21);
                    num20 = 1f - num21;
                }
            }
            else if (num20 + num21 <= 1f)
            {
                if (num20 < 0f)
                {
                    if (num21 < 0f)
                    {
                        num22 = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge1, ref num19, ref num21);
                        num20 = 0f;
                        num23 = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge0, ref num24, ref candidateU);
                        candidateV = 0f;
                        UpdateClosestDistance(num23, num24, candidateU, candidateV, ref num22, ref num19, ref num20, ref num21);
                    }
                    else
                    {
                        num22 = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge1, ref num19, ref num21);
                        num20 = 0f;
                    }
                    Vector3 origin8 = origin + dir;
                    num23 = GetClosestPoint2TriangleSquared(origin8, p0, triEdge0, triEdge1, ref code, ref candidateU, ref candidateV);
                    num24 = 1f;
                    UpdateClosestDistance(num23, num24, candidateU, candidateV, ref num22, ref num19, ref num20, ref num21);
                }
                else if (num21 < 0f)
                {
                    num22 = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge0, ref num19, ref num20);
                    num21 = 0f;
                    Vector3 origin9 = origin + dir;
                    num23 = GetClosestPoint2TriangleSquared(origin9, p0, triEdge0, triEdge1, ref code, ref candidateU, ref candidateV);
                    num24 = 1f;
                    UpdateClosestDistance(num23, num24, candidateU, candidateV, ref num22, ref num19, ref num20, ref num21);
                }
                else
                {
                    Vector3 origin10 = origin + dir;
                    num22 = GetClosestPoint2TriangleSquared(origin10, p0, triEdge0, triEdge1, ref code, ref num20, ref num21);
                    num19 = 1f;
                }
            }
            else
            {
                if (num20 < 0f)
                {
                    num22 = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge1, ref num19, ref num21);
                    num20 = 0f;
                    Vector3 origin11 = p0 + triEdge0;
                    Vector3 extent7 = triEdge1 - triEdge0;
                    num23 = GetDistanceOfSegment2SegmentSquared(origin, dir, origin11, extent7, ref num24, ref candidateV);
                    candidateU = 1f - candidateV;
                    UpdateClosestDistance(num23, num24, candidateU, candidateV, ref num22, ref num19, ref num20, ref num21);
                }
                else if (num21 < 0f)
                {
                    num22 = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge0, ref num19, ref num20);
                    num21 = 0f;
                    Vector3 origin12 = p0 + triEdge0;
                    Vector3 extent8 = triEdge1 - triEdge0;
                    num23 = GetDistanceOfSegment2SegmentSquared(origin, dir, origin12, extent8, ref num24, ref candidateV);
                    candidateU = 1f - candidateV;
                    UpdateClosestDistance(num23, num24, candidateU, candidateV, ref num22, ref num19, ref num20, ref num21);
                }
                else
                {
                    Vector3 origin13 = p0 + triEdge0;
                    Vector3 extent9 = triEdge1 - triEdge0;
                    num22 = GetDistanceOfSegment2SegmentSquared(origin, dir, origin13, extent9, ref num19, ref num21);
                    num20 = 1f - num21;
                }
                Vector3 origin14 = origin + dir;
                num23 = GetClosestPoint2TriangleSquared(origin14, p0, triEdge0, triEdge1, ref code, ref candidateU, ref candidateV);
                num24 = 1f;
                UpdateClosestDistance(num23, num24, candidateU, candidateV, ref num22, ref num19, ref num20, ref num21);
            }
        }
        else
        {
            num22 = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge0, ref num19, ref num20);
            num21 = 0f;
            num23 = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge1, ref num24, ref candidateV);
            candidateU = 0f;
            UpdateClosestDistance(num23, num24, candidateU, candidateV, ref num22, ref num19, ref num20, ref num21);
            Vector3 origin15 = p0 + triEdge0;
            Vector3 extent10 = triEdge1 - triEdge0;
            num23 = GetDistanceOfSegment2SegmentSquared(origin, dir, origin15, extent10, ref num24, ref candidateV);
            candidateU = 1f - candidateV;
            UpdateClosestDistance(num23, num24, candidateU, candidateV, ref num22, ref num19, ref num20, ref num21);
            num23 = GetClosestPoint2TriangleSquared(origin, p0, triEdge0, triEdge1, ref code, ref candidateU, ref candidateV);
            num24 = 0f;
            UpdateClosestDistance(num23, num24, candidateU, candidateV, ref num22, ref num19, ref num20, ref num21);
            Vector3 origin16 = origin + dir;
            num23 = GetClosestPoint2TriangleSquared(origin16, p0, triEdge0, triEdge1, ref code, ref candidateU, ref candidateV);
            num24 = 1f;
            UpdateClosestDistance(num23, num24, candidateU, candidateV, ref num22, ref num19, ref num20, ref num21);
        }
        t = num19;
        u = num20;
        v = num21;
        return Mathf.Max(0f, num22);
    }

    public static Vector3 GetClosestPoint(Vector3 linePointA, Vector3 linePointB, Vector3 a, Vector3 b, Vector3 c, out Vector3 closestPoint)
    {
        float d;
        float d2;
        float num = IntersectLineTri(linePointA, linePointB - linePointA, a, b, c, out d, out d2);
        if (num >= 0f && num <= 1f)
        {
            closestPoint = (1f - num) * linePointA + num * linePointB;
            return a + ((b - a) * d + (c - a) * d2);
        }
        float d3;
        float num2;
        float d4;
        Vector3 vector = ClosestPointToTriangleEdge(linePointA, linePointB, a, b, c, out d3, out num2, out d4);
        Vector3 vector2 = ClosestPoint(a, b, c, linePointA);
        Vector3 vector3 = ClosestPoint(a, b, c, linePointB);
        Vector3 vector4 = GetPoint(linePointA, linePointB, d4);
        float sqrMagnitude = (vector - vector4).sqrMagnitude;
        float sqrMagnitude2 = (vector2 - linePointA).sqrMagnitude;
        float sqrMagnitude3 = (vector3 - linePointB).sqrMagnitude;
        if (sqrMagnitude <= sqrMagnitude2 && sqrMagnitude <= sqrMagnitude3)
        {
            closestPoint = vector4;
            return vector;
        }
        if (sqrMagnitude2 <= sqrMagnitude3)
        {
            closestPoint = linePointA;
            return vector2;
        }
        closestPoint = linePointB;
        return vector3;
    }

    public static Vector3 ClosestPointToTriangleEdge(Vector3 linePointA, Vector3 linePointB, Vector3 a, Vector3 b, Vector3 c, out float u, out float v, out float d)
    {
        float num2;
        float num4;
        Vector3 vector = ClosestPoint(a, b, linePointA, linePointB, out num2, out num4);
        float num3;
        float num5;
        float num6;
        Vector3 vector2 = ClosestPoint(b, c, linePointA, linePointB, out num3, out num5);
        Vector3 vector3 = ClosestPoint(c, a, linePointA, linePointB, out num6, out float num7);
        Vector3 vector4 = GetPoint(linePointA, linePointB, num4);
        Vector3 vector5 = GetPoint(linePointA, linePointB, num5);
        Vector3 vector6 = GetPoint(linePointA, linePointB, num7);
        float sqrMagnitude = (vector - vector4).sqrMagnitude;
        float sqrMagnitude2 = (vector2 - vector5).sqrMagnitude;
        float sqrMagnitude3 = (vector3 - vector6).sqrMagnitude;
        if (sqrMagnitude <= sqrMagnitude2 && sqrMagnitude <= sqrMagnitude3)
        {
            Vector3 vector7 = BarycentricUVW(a, b, c, vector);
            u = vector7.x;
            v = vector7.y;
            d = num4;
            return vector;
        }
        if (sqrMagnitude2 <= sqrMagnitude3)
        {
            Vector3 vector8 = BarycentricUVW(a, b, c, vector2);
            u = vector8.x;
            v = vector8.y;
            d = num5;
            return vector2;
        }
        Vector3 vector9 = BarycentricUVW(a, b, c, vector3);
        u = vector9.x;
        v = vector9.y;
        d = num7;
        return vector3;
    }

    public static Vector3 BarycentricUVW(Vector3 a, Vector3 b, Vector3 c, Vector3 point)
    {
        Vector3 lhs = Vector3.Cross(b - a, c - a);
        float d;
        float d2;
        float num;
        float num2 = Mathf.Abs(lhs.x);
        float num3 = Mathf.Abs(lhs.y);
        float num4 = Mathf.Abs(lhs.z);
        if (num2 >= num3 && num2 >= num4)
        {
            d = TriArea2D(point.y, point.z, b.y, b.z, c.y, c.z);
            d2 = TriArea2D(point.y, point.z, c.y, c.z, a.y, a.z);
            num = 1f / lhs.x;
        }
        else if (num3 >= num4)
        {
            d = TriArea2D(point.x, point.z, b.x, b.z, c.x, c.z);
            d2 = TriArea2D(point.x, point.z, c.x, c.z, a.x, a.z);
            num = 1f / -lhs.y;
        }
        else
        {
            d = TriArea2D(point.x, point.y, b.x, b.y, c.x, c.y);
            d2 = TriArea2D(point.x, point.y, c.x, c.y, a.x, a.y);
            num = 1f / lhs.z;
        }
        float num5 = d * num;
        float num6 = d2 * num;
        float num7 = 1f - num5 - num6;
        return new Vector3(num5, num6, num7);
    }

    public static float TriArea2D(float x1, float y1, float x2, float y2, float x3, float y3)
    {
        return (x1 - x2) * (y2 - y3) - (x2 - x3) * (y1 - y2);
    }

    public static float Distance(Vector3 lineA0, Vector3 lineB0, Vector3 lineA1, Vector3 lineB1, ref float t, ref float s)
    {
        Vector3 vector = ClosestPoint(lineA0, lineB0, lineA1, lineB1, out t, out s);
        Vector3 point = GetPoint(lineA0, lineB0, t);
        Vector3 point2 = GetPoint(lineA1, lineB1, s);
        Vector3 vector2 = point - point2;
        return vector2.magnitude;
    }

    public static Vector3 GetPoint(Vector3 lineA, Vector3 lineB, float d)
    {
        return (1f - d) * lineA + d * lineB;
    }

    public static float IntersectLineTri(Vector3 linePointA, Vector3 lineDir, Vector3 a, Vector3 b, Vector3 c, out float u, out float v)
    {
        u = 0f;
        v = 0f;
        Vector3 vector = b - a;
        Vector3 vector2 = c - a;
        Vector3 vector3 = Vector3.Cross(lineDir, vector2);
        float num = Vector3.Dot(vector, vector3);
        if (Mathf.Abs(num) <= ZERO_TOLERANCE)
        {
            return float.PositiveInfinity;
        }
        float num2 = 1f / num;
        Vector3 vector4 = linePointA - a;
        u = Vector3.Dot(vector4, vector3) * num2;
        if (u < -ZERO_TOLERANCE || u > 1f + ZERO_TOLERANCE)
        {
            return float.PositiveInfinity;
        }
        Vector3 vector5 = Vector3.Cross(vector4, vector);
        v = Vector3.Dot(lineDir, vector5) * num2;
        if (v < -ZERO_TOLERANCE || u + v > 1f + ZERO_TOLERANCE)
        {
            return float.PositiveInfinity;
        }
        return Vector3.Dot(vector2, vector5) * num2;
    }

    public static Vector3 ClosestPoint(Vector3 lineA0, Vector3 lineB0, Vector3 lineA1, Vector3 lineB1, out float d, out float d2)
    {
        Vector3 v = lineB0 - lineA0;
        Vector3 v2 = lineB1 - lineA1;
        ClosestPointLineLine(lineA0, v, lineA1, v2, out d, out d2);
        if (d >= 0f && d <= 1f && d2 >= 0f && d2 <= 1f)
        {
            return lineA0 + d * v;
        }
        if (d >= 0f && d <= 1f)
        {
            Vector3 point;
            if (d2 < 0f)
            {
                d2 = 0f;
                point = lineA1;
            }
            else
            {
                d2 = 1f;
                point = lineB1;
            }
            return ClosestPoint(lineA0, lineB0, ref point, ref d);
        }
        if (d2 >= 0f && d2 <= 1f)
        {
            Vector3 lineA2;
            if (d < 0f)
            {
                d = 0f;
                lineA2 = lineA0;
            }
            else
            {
                d = 1f;
                lineA2 = lineB0;
            }
            ClosestPoint(lineA1, lineB1, ref lineA2, ref d2);
            return lineA2;
        }
        Vector3 point2;
        if (d < 0f)
        {
            point2 = lineA0;
            d = 0f;
        }
        else
        {
            point2 = lineB0;
            d = 1f;
        }
        Vector3 lineA3;
        if (d2 < 0f)
        {
            lineA3 = lineA1;
            d2 = 0f;
        }
        else
        {
            lineA3 = lineB1;
            d2 = 1f;
        }
        float num3 = 0f;
        float num4 = 0f;
        Vector3 result = ClosestPoint(lineA0, lineB0, ref lineA3, ref num3);
        Vector3 result2 = ClosestPoint(lineA1, lineB1, ref point2, ref num4);
        if ((result - lineA3).sqrMagnitude <= (result2 - point2).sqrMagnitude)
        {
            d = num3;
            return result;
        }
        d2 = num4;
        return point2;
    }

    public static void ClosestPointLineLine(Vector3 v0, Vector3 v10, Vector3 v2, Vector3 v32, out float d, out float d2)
    {
        d = (d2 = float.PositiveInfinity);
        if (Mathf.Abs(v10.x) <= ZERO_TOLERANCE && Mathf.Abs(v10.y) <= ZERO_TOLERANCE && Mathf.Abs(v10.z) <= ZERO_TOLERANCE)
        {
            return;
        }
        if (Mathf.Abs(v32.x) <= ZERO_TOLERANCE && Mathf.Abs(v32.y) <= ZERO_TOLERANCE && Mathf.Abs(v32.z) <= ZERO_TOLERANCE)
        {
            return;
        }
        Vector3 vector = v0 - v2;
        float num = Vector3.Dot(vector, v32);
        float num2 = Vector3.Dot(v32, v10);
        float num3 = Vector3.Dot(v32, v32);
        if (num3 == 0f)
        {
            return;
        }
        float num4 = Vector3.Dot(vector, v10);
        float num5 = Vector3.Dot(v10, v10);
        float num6 = num5 * num3 - num2 * num2;
        if (num6 != 0f)
        {
            d = (num * num2 - num4 * num3) / num6;
        }
        else
        {
            d = 0f;
        }
        d2 = (num + d * num2) / num3;
    }

    public static Vector3 ClosestPoint(Vector3 lineA, Vector3 lineB, ref Vector3 point, ref float d)
    {
        Vector3 lhs = lineB - lineA;
        d = Mathf.Clamp01(Vector3.Dot(point - lineA, lhs) / lhs.sqrMagnitude);
        return lineA + d * lhs;
    }

    public static Vector3 ClosestPoint(Vector3 a, Vector3 b, Vector3 c, Vector3 p)
    {
        Vector3 lhs = b - a;
        Vector3 rhs = c - a;
        Vector3 lhs2 = p - a;
        float num = Vector3.Dot(lhs, lhs2);
        float num2 = Vector3.Dot(rhs, lhs2);
        if (num <= 0f && num2 <= 0f)
        {
            return a;
        }
        Vector3 rhs2 = p - b;
        float num3 = Vector3.Dot(lhs, rhs2);
        float num4 = Vector3.Dot(rhs, rhs2);
        if (num3 >= 0f && num4 <= num3)
        {
            return b;
        }
        float num5 = num * num4 - num3 * num2;
        if (num5 <= 0f && num >= 0f && num3 <= 0f)
        {
            float num6 = num / (num - num3);
            return a + num6 * lhs;
        }
        Vector3 rhs3 = p - c;
        float num7 = Vector3.Dot(lhs, rhs3);
        float num8 = Vector3.Dot(rhs, rhs3);
        if (num8 >= 0f && num7 <= num8)
        {
            return c;
        }
        float num9 = num7 * num2 - num * num8;
        if (num9 <= 0f && num2 >= 0f && num8 <= 0f)
        {
            float num10 = num2 / (num2 - num8);
            return a + num10 * rhs;
        }
        float num11 = num3 * num8 - num7 * num4;
        if (num11 <= 0f && num4 - num3 >= 0f && num7 - num8 >= 0f)
        {
            float num12 = (num4 - num3) / (num4 - num3 + num7 - num8);
            return b + num12 * (c - b);
        }
        float num13 = 1f / (num11 + num9 + num5);
        float num14 = num9 * num13;
        float num15 = num5 * num13;
        return a + lhs * num14 + rhs * num15;
    }

    public static float InverseSqrtFast(float x)
    {
        float num = 0.5f * x;
        byte[] bytes = BitConverter.GetBytes(x);
        int value = BitConverter.ToInt32(bytes, 0);
        int value2 = 1597463174 - (value >> 1);
        bytes = BitConverter.GetBytes(value2);
        x = BitConverter.ToSingle(bytes, 0);
        x *= 1.5f - num * x * x;
        return x;
    }

    private static float intBitsToFloat(int i)
    {
        byte[] bytes = BitConverter.GetBytes(i);
        float result = BitConverter.ToSingle(bytes, 0);
        return result;
    }

    private static int floatToIntBits(float x)
    {
        byte[] bytes = BitConverter.GetBytes(x);
        int result = BitConverter.ToInt32(bytes, 0);
        return result;
    }

    public static float SqrtFast(float va)
    {
        return InverseSqrtFast(va) * va;
    }

    public static void NormalizedFast(ref Vector3 va)
    {
        float num = va.x;
        float num2 = va.y;
        float num3 = va.z;
        float num4 = num * num + num2 * num2 + num3 * num3;
        float num5 = InverseSqrtFast(num4);
        va.x = num * num5;
        va.y = num2 * num5;
        va.z = num3 * num5;
    }

    public static float MagnitudeFast(Vector3 va)
    {
        float num = va.x;
        float num2 = va.y;
        float num3 = va.z;
        float num4 = num * num + num2 * num2 + num3 * num3;
        return InverseSqrtFast(num4) * num4;
    }

    public static float MagnitudeFastBySqr(float va)
    {
        return InverseSqrtFast(va) * va;
    }

    public static void NormalizedFastBySqr(ref Vector3 va, float sqrt)
    {
        float num = InverseSqrtFast(sqrt);
        va.x *= num;
        va.y *= num;
        va.z *= num;
    }
}
