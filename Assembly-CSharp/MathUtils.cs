/*
 * Computes closest points and squared distances between points, segments and triangles in 3D, plus
 * a few approximate square-root helpers. Triangle queries pick the region (vertex, edge or face)
 * that holds the nearest point and give it as barycentric weights. Segment-to-triangle distance
 * solves the unconstrained minimum first, then falls back to edge-versus-segment and
 * endpoint-versus-triangle candidates, keeping the smallest through UpdateClosestDistance. A
 * second family (GetClosestPoint, ClosestPoint overloads, IntersectLineTri) works on segments
 * given by two endpoints and returns points rather than squared distances. All members are static
 * and share only the two tolerance fields, so calls can be made in any order.
 */
using System;
using UnityEngine;

public class MathUtils
{
    /// <summary>
    /// Tolerance for near-zero determinants and coordinates in the segment-segment, line-triangle
    /// and line-line tests.
    /// </summary>
    private static float ZERO_TOLERANCE = 1e-06f;
    /// <summary>
    /// Square of ZERO_TOLERANCE; compared against squared lengths, so a segment shorter than 1e-6
    /// counts as a point.
    /// </summary>
    private static float ZERO_TOLERANCE_SQUARE = 1e-12f;

    /// <summary>
    /// Returns the point of triangle abc nearest to p by testing, in turn, vertex a, vertex b, edge
    /// ab, vertex c, edge ac, edge bc and finally the face. code names the region chosen; s and t
    /// are the weights of b and c, so the result always equals a + s*(b-a) + t*(c-a). Dot products
    /// are reused between tests, which is why the order of the checks matters.
    /// </summary>
    public static Vector3 GetClosestPoint2Triangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c, ref FeatureCode code, ref float s, ref float t)
    {
        Vector3 ab = b - a;
        Vector3 ac = c - a;
        Vector3 ap = p - a;
        float d1 = Vector3.Dot(ab, ap);
        float d2 = Vector3.Dot(ac, ap);
        // Both projections onto the edges leaving a are non-positive, so p lies behind a on both
        // edges. Example: a=(0,0,0), b=(1,0,0), c=(0,1,0), p=(-1,-1,5) gives d1=-1, d2=-1, so the
        // result is a.
        if (d1 <= 0f && d2 <= 0f)
        {
            s = 0f;
            t = 0f;
            code = FeatureCode.FC_VERTEX0;
            return a;
        }
        Vector3 bp = p - b;
        float d3 = Vector3.Dot(ab, bp);
        float d4 = Vector3.Dot(ac, bp);
        // p is past b along ab (d3>=0) and no further toward c than toward b, so b is nearest.
        if (d3 >= 0f && d4 <= d3)
        {
            s = 1f;
            t = 0f;
            code = FeatureCode.FC_VERTEX1;
            return b;
        }
        // vc is the signed area weight for c; when it is non-positive and p projects between a and
        // b, the nearest point is on edge ab. Example with the triangle above and p=(0.5,-1,0):
        // d1=0.5, d3=-0.5, d2=-1, d4=-1, vc=-1, t01=0.5/(0.5+0.5)=0.5, giving (0.5,0,0).
        float vc = d1 * d4 - d3 * d2;
        if (vc <= 0f && d1 >= 0f && d3 <= 0f)
        {
            float t01 = d1 / (d1 - d3);
            s = t01;
            t = 0f;
            code = FeatureCode.FC_EDGE01;
            return a + t01 * ab;
        }
        Vector3 cp = p - c;
        float d5 = Vector3.Dot(ab, cp);
        float d6 = Vector3.Dot(ac, cp);
        // Mirror of the vertex-b test for vertex c, using projections of p-c.
        if (d6 >= 0f && d5 <= d6)
        {
            s = 0f;
            t = 1f;
            code = FeatureCode.FC_VERTEX2;
            return c;
        }
        // vb is the weight for b; non-positive vb with p projecting inside ac puts the answer on
        // edge ac, with t as the fraction from a to c.
        float vb = d5 * d2 - d1 * d6;
        if (vb <= 0f && d2 >= 0f && d6 <= 0f)
        {
            float t20 = d2 / (d2 - d6);
            s = 0f;
            t = t20;
            code = FeatureCode.FC_EDGE20;
            return a + t20 * ac;
        }
        // va is the weight for a; the edge bc case sets s=1-t12 so the weights still describe the
        // point relative to a.
        float va = d3 * d6 - d5 * d4;
        if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f)
        {
            float t12 = (d4 - d3) / (d4 - d3 + d5 - d6);
            s = 1f - t12;
            t = t12;
            code = FeatureCode.FC_EDGE12;
            return b + t12 * (c - b);
        }
        // Face region: va, vb and vc are all positive here, so their sum is non-zero. Example
        // p=(0.25,0.25,3) gives va=0.5, vb=0.25, vc=0.25, so v=w=0.25 and the result is
        // (0.25,0.25,0).
        float denom = 1f / (va + vb + vc);
        float v = vb * denom;
        float w = vc * denom;
        s = v;
        t = w;
        code = FeatureCode.FC_FACE;
        return a + ab * v + ac * w;
    }

    /// <summary>
    /// Tests containment in the XY plane only, using the z components of the three cross products.
    /// Either winding is accepted because all signs may be non-negative or all non-positive; a
    /// point on an edge gives a zero and counts as inside.
    /// </summary>
    public static bool IsInTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
    {
        Vector3 pa = p - a;
        Vector3 pb = p - b;
        Vector3 pc = p - c;
        Vector3 crossAB = Vector3.Cross(pa, pb);
        Vector3 crossBC = Vector3.Cross(pb, pc);
        Vector3 crossCA = Vector3.Cross(pc, pa);
        return (crossAB.z >= 0f && crossBC.z >= 0f && crossCA.z >= 0f) || (crossAB.z <= 0f && crossBC.z <= 0f && crossCA.z <= 0f);
    }

    /// <summary>
    /// Takes the triangle as an origin plus two edge vectors, rebuilds the corners and returns the
    /// squared distance from p. s and t weight edge0 and edge1, so the nearest point is
    /// triangleOrigin + s*triangleEdge0 + t*triangleEdge1.
    /// </summary>
    public static float GetClosestPoint2TriangleSquared(Vector3 p, Vector3 triangleOrigin, Vector3 triangleEdge0, Vector3 triangleEdge1, ref FeatureCode code, ref float s, ref float t)
    {
        Vector3 b = triangleEdge0 + triangleOrigin;
        Vector3 c = triangleEdge1 + triangleOrigin;
        Vector3 closestPoint = GetClosestPoint2Triangle(p, triangleOrigin, b, c, ref code, ref s, ref t);
        return (closestPoint - p).sqrMagnitude;
    }

    /// <summary>
    /// Squared distance between two centered segments origin + s*dir with s in [-extent, extent].
    /// The formulas give s squared a coefficient of one, so both directions must be unit length or
    /// zero. u and v receive the parameters in that centered range, not in [0,1].
    /// </summary>
    public static float GetDistanceOfSegment2SegmentSquared2(Vector3 origin0, Vector3 dir0, float extent0, Vector3 origin1, Vector3 dir1, float extent1, ref float u, ref float v)
    {
        // a01, b0, b1 and c are the coefficients of the quadratic s0^2 + 2*a01*s0*s1 + s1^2 +
        // 2*b0*s0 + 2*b1*s1 + c that every branch evaluates.
        Vector3 diff = origin0 - origin1;
        float a01 = -Vector3.Dot(dir0, dir1);
        float b0 = Vector3.Dot(diff, dir0);
        float b1 = -Vector3.Dot(diff, dir1);
        float c = diff.sqrMagnitude;
        // With unit directions det is the squared sine of the angle between them; below
        // ZERO_TOLERANCE the segments are handled as parallel.
        float det = Mathf.Abs(1f - a01 * a01);
        float s0;
        float s1;
        float sqrDist;
        if (det >= ZERO_TOLERANCE)
        {
            // s0 and s1 are the unconstrained minimizers still multiplied by det, so they are
            // compared with extent*det and divided only if they fall inside both ranges.
            s0 = a01 * b1 - b0;
            s1 = a01 * b0 - b1;
            float extDet0 = extent0 * det;
            float extDet1 = extent1 * det;
            // The nested tests split the (s0, s1) plane into nine regions: inside, four sides and
            // four corners, each clamping one or both parameters.
            if (s0 >= -extDet0)
            {
                if (s0 <= extDet0)
                {
                    if (s1 >= -extDet1)
                    {
                        if (s1 <= extDet1)
                        {
                            float invDet = 1f / det;
                            s0 *= invDet;
                            s1 *= invDet;
                            // Interior region: the quadratic is evaluated at the unconstrained
                            // minimum.
                            sqrDist = s0 * (s0 + a01 * s1 + 2f * b0) + s1 * (a01 * s0 + s1 + 2f * b1) + c;
                        }
                        else
                        {
                            // s1 is clamped to its end; tmpS0 = -(a01*s1+b0) is the best s0 for
                            // that fixed s1, which is then clamped to the range of s0.
                            s1 = extent1;
                            float tmpS0 = -(a01 * s1 + b0);
                            if (tmpS0 < -extent0)
                            {
                                s0 = -extent0;
                                // With s0 clamped away from tmpS0 the quadratic reduces to
                                // s0*(s0-2*tmpS0) + s1*(s1+2*b1) + c.
                                sqrDist = s0 * (s0 - 2f * tmpS0) + s1 * (s1 + 2f * b1) + c;
                            }
                            else if (tmpS0 <= extent0)
                            {
                                s0 = tmpS0;
                                // When tmpS0 is in range the s0 terms collapse to -s0^2.
                                sqrDist = -s0 * s0 + s1 * (s1 + 2f * b1) + c;
                            }
                            else
                            {
                                s0 = extent0;
                                sqrDist = s0 * (s0 - 2f * tmpS0) + s1 * (s1 + 2f * b1) + c;
                            }
                        }
                    }
                    else
                    {
                        s1 = -extent1;
                        float tmpS0 = -(a01 * s1 + b0);
                        if (tmpS0 < -extent0)
                        {
                            s0 = -extent0;
                            sqrDist = s0 * (s0 - 2f * tmpS0) + s1 * (s1 + 2f * b1) + c;
                        }
                        else if (tmpS0 <= extent0)
                        {
                            s0 = tmpS0;
                            sqrDist = -s0 * s0 + s1 * (s1 + 2f * b1) + c;
                        }
                        else
                        {
                            s0 = extent0;
                            sqrDist = s0 * (s0 - 2f * tmpS0) + s1 * (s1 + 2f * b1) + c;
                        }
                    }
                }
                else if (s1 >= -extDet1)
                {
                    if (s1 <= extDet1)
                    {
                        s0 = extent0;
                        float tmpS1 = -(a01 * s0 + b1);
                        if (tmpS1 < -extent1)
                        {
                            s1 = -extent1;
                            sqrDist = s1 * (s1 - 2f * tmpS1) + s0 * (s0 + 2f * b0) + c;
                        }
                        else if (tmpS1 <= extent1)
                        {
                            s1 = tmpS1;
                            sqrDist = -s1 * s1 + s0 * (s0 + 2f * b0) + c;
                        }
                        else
                        {
                            s1 = extent1;
                            sqrDist = s1 * (s1 - 2f * tmpS1) + s0 * (s0 + 2f * b0) + c;
                        }
                    }
                    else
                    {
                        s1 = extent1;
                        float tmpS0 = -(a01 * s1 + b0);
                        if (tmpS0 < -extent0)
                        {
                            s0 = -extent0;
                            sqrDist = s0 * (s0 - 2f * tmpS0) + s1 * (s1 + 2f * b1) + c;
                        }
                        else if (tmpS0 <= extent0)
                        {
                            s0 = tmpS0;
                            sqrDist = -s0 * s0 + s1 * (s1 + 2f * b1) + c;
                        }
                        else
                        {
                            // Corner region: after trying s1 at its end, if the best s0 also
                            // leaves its range, s0 is fixed and s1 is re-solved, since the minimum
                            // may lie on either adjoining side.
                            s0 = extent0;
                            float tmpS1 = -(a01 * s0 + b1);
                            if (tmpS1 < -extent1)
                            {
                                s1 = -extent1;
                                sqrDist = s1 * (s1 - 2f * tmpS1) + s0 * (s0 + 2f * b0) + c;
                            }
                            else if (tmpS1 <= extent1)
                            {
                                s1 = tmpS1;
                                sqrDist = -s1 * s1 + s0 * (s0 + 2f * b0) + c;
                            }
                            else
                            {
                                s1 = extent1;
                                sqrDist = s1 * (s1 - 2f * tmpS1) + s0 * (s0 + 2f * b0) + c;
                            }
                        }
                    }
                }
                else
                {
                    s1 = -extent1;
                    float tmpS0 = -(a01 * s1 + b0);
                    if (tmpS0 < -extent0)
                    {
                        s0 = -extent0;
                        sqrDist = s0 * (s0 - 2f * tmpS0) + s1 * (s1 + 2f * b1) + c;
                    }
                    else if (tmpS0 <= extent0)
                    {
                        s0 = tmpS0;
                        sqrDist = -s0 * s0 + s1 * (s1 + 2f * b1) + c;
                    }
                    else
                    {
                        s0 = extent0;
                        float tmpS1 = -(a01 * s0 + b1);
                        // Here the re-solved s1 is checked against the upper end first, matching
                        // the corner approached from below on s1.
                        if (tmpS1 > extent1)
                        {
                            s1 = extent1;
                            sqrDist = s1 * (s1 - 2f * tmpS1) + s0 * (s0 + 2f * b0) + c;
                        }
                        else if (tmpS1 >= -extent1)
                        {
                            s1 = tmpS1;
                            sqrDist = -s1 * s1 + s0 * (s0 + 2f * b0) + c;
                        }
                        else
                        {
                            s1 = -extent1;
                            sqrDist = s1 * (s1 - 2f * tmpS1) + s0 * (s0 + 2f * b0) + c;
                        }
                    }
                }
            }
            else if (s1 >= -extDet1)
            {
                // s0 is below its lower end; the remaining branches mirror the ones above with s0
                // fixed at -extent0.
                if (s1 <= extDet1)
                {
                    s0 = -extent0;
                    float tmpS1 = -(a01 * s0 + b1);
                    if (tmpS1 < -extent1)
                    {
                        s1 = -extent1;
                        sqrDist = s1 * (s1 - 2f * tmpS1) + s0 * (s0 + 2f * b0) + c;
                    }
                    else if (tmpS1 <= extent1)
                    {
                        s1 = tmpS1;
                        sqrDist = -s1 * s1 + s0 * (s0 + 2f * b0) + c;
                    }
                    else
                    {
                        s1 = extent1;
                        sqrDist = s1 * (s1 - 2f * tmpS1) + s0 * (s0 + 2f * b0) + c;
                    }
                }
                else
                {
                    s1 = extent1;
                    float tmpS0 = -(a01 * s1 + b0);
                    if (tmpS0 > extent0)
                    {
                        s0 = extent0;
                        sqrDist = s0 * (s0 - 2f * tmpS0) + s1 * (s1 + 2f * b1) + c;
                    }
                    else if (tmpS0 >= -extent0)
                    {
                        s0 = tmpS0;
                        sqrDist = -s0 * s0 + s1 * (s1 + 2f * b1) + c;
                    }
                    else
                    {
                        s0 = -extent0;
                        float tmpS1 = -(a01 * s0 + b1);
                        if (tmpS1 < -extent1)
                        {
                            s1 = -extent1;
                            sqrDist = s1 * (s1 - 2f * tmpS1) + s0 * (s0 + 2f * b0) + c;
                        }
                        else if (tmpS1 <= extent1)
                        {
                            s1 = tmpS1;
                            sqrDist = -s1 * s1 + s0 * (s0 + 2f * b0) + c;
                        }
                        else
                        {
                            s1 = extent1;
                            sqrDist = s1 * (s1 - 2f * tmpS1) + s0 * (s0 + 2f * b0) + c;
                        }
                    }
                }
            }
            else
            {
                // Lower corner for both parameters; s1 is fixed at -extent1 first, and s0 is
                // re-solved only when tmpS0 leaves its range.
                s1 = -extent1;
                float tmpS0 = -(a01 * s1 + b0);
                if (tmpS0 > extent0)
                {
                    s0 = extent0;
                    sqrDist = s0 * (s0 - 2f * tmpS0) + s1 * (s1 + 2f * b1) + c;
                }
                else if (tmpS0 >= -extent0)
                {
                    s0 = tmpS0;
                    sqrDist = -s0 * s0 + s1 * (s1 + 2f * b1) + c;
                }
                else
                {
                    s0 = -extent0;
                    float tmpS1 = -(a01 * s0 + b1);
                    if (tmpS1 < -extent1)
                    {
                        s1 = -extent1;
                        sqrDist = s1 * (s1 - 2f * tmpS1) + s0 * (s0 + 2f * b0) + c;
                    }
                    else if (tmpS1 <= extent1)
                    {
                        s1 = tmpS1;
                        sqrDist = -s1 * s1 + s0 * (s0 + 2f * b0) + c;
                    }
                    else
                    {
                        s1 = extent1;
                        sqrDist = s1 * (s1 - 2f * tmpS1) + s0 * (s0 + 2f * b0) + c;
                    }
                }
            }
        }
        else
        {
            // Parallel case: sign turns dir1 to point along dir0, b0Avg averages the two
            // projections of diff, and lambda is the offset along the shared direction, clamped to
            // the sum of the half-lengths.
            float e0pe1 = extent0 + extent1;
            float sign = (a01 > 0f) ? -1f : 1f;
            float b0Avg = 0.5f * (b0 - sign * b1);
            float lambda = -b0Avg;
            if (lambda < -e0pe1)
            {
                lambda = -e0pe1;
            }
            else if (lambda > e0pe1)
            {
                lambda = e0pe1;
            }
            // The clamped offset is split between the segments in proportion to extent1. Example
            // extents 1 and 1 with lambda clamped to 2: s1 = -sign, s0 = 2 - 1 = 1, so both sit at
            // their ends.
            s1 = -sign * lambda * extent1 / e0pe1;
            s0 = lambda + sign * s1;
            sqrDist = lambda * (lambda + 2f * b0Avg) + c;
        }
        u = s0;
        v = s1;
        // Clamping at zero removes small negative results caused by float rounding in the expanded
        // quadratic.
        return Mathf.Max(0f, sqrDist);
    }

    /// <summary>
    /// Takes each segment as a start point plus its full vector and converts it to a center, unit
    /// direction and half-length for GetDistanceOfSegment2SegmentSquared2. u and v come back as
    /// fractions along each vector, so 0 is the start and 1 the end.
    /// </summary>
    public static float GetDistanceOfSegment2SegmentSquared(Vector3 origin0, Vector3 extent0, Vector3 origin1, Vector3 extent1, ref float u, ref float v)
    {
        Vector3 dir0 = extent0;
        Vector3 center0 = origin0 + extent0 * 0.5f;
        float length0 = extent0.magnitude;
        // A zero-length vector keeps a zero direction and zero half-length, so the inner call
        // treats the segment as its center point and the fraction is forced to 0 afterwards.
        bool hasLength0 = !length0.Equals(0f);
        float invLength0 = 0f;
        if (hasLength0)
        {
            invLength0 = 1f / length0;
            dir0 *= invLength0;
            // Halved only after the inverse of the full length is taken, so (half + s) / full maps
            // [-half, half] to [0,1]. Example length 4: half 2, s=-2 gives 0, s=0 gives 0.5, s=2
            // gives 1.
            length0 *= 0.5f;
        }
        Vector3 dir1 = extent1;
        Vector3 center1 = origin1 + extent1 * 0.5f;
        float length1 = extent1.magnitude;
        bool hasLength1 = !length1.Equals(0f);
        float invLength1 = 0f;
        if (hasLength1)
        {
            invLength1 = 1f / length1;
            dir1 *= invLength1;
            length1 *= 0.5f;
        }
        float sqrDist = GetDistanceOfSegment2SegmentSquared2(center0, dir0, length0, center1, dir1, length1, ref u, ref v);
        u = (hasLength0 ? ((length0 + u) * invLength0) : 0f);
        v = (hasLength1 ? ((length1 + v) * invLength1) : 0f);
        return sqrDist;
    }

    /// <summary>
    /// Replaces the best distance and its three parameters only when the candidate is strictly
    /// smaller, so on a tie the earlier result stays.
    /// </summary>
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

    /// <summary>
    /// Squared distance between the segment origin + t*dir (t in [0,1], dir the full segment
    /// vector) and the triangle p0 + u*triEdge0 + v*triEdge1. The unconstrained minimum in (t,u,v)
    /// is found first; if it breaks a constraint, the nearest boundary features (triangle edges
    /// against the segment, segment endpoints against the triangle) are measured and the smallest
    /// kept. triNormal receives the unnormalized cross of the two edges on every path.
    /// </summary>
    public static float GetSegment2TriangleSquared(Vector3 origin, Vector3 dir, Vector3 p0, Vector3 triEdge0, Vector3 triEdge1, ref Vector3 triNormal, ref float t, ref float u, ref float v)
    {
        FeatureCode code = FeatureCode.FC_UNDEFINED;
        float a00 = dir.sqrMagnitude;
        // A segment shorter than the tolerance is handled as the single point origin, with t fixed
        // at 0.
        if (a00 < ZERO_TOLERANCE_SQUARE)
        {
            t = 0f;
            triNormal = Vector3.Cross(triEdge0, triEdge1);
            return GetClosestPoint2TriangleSquared(origin, p0, triEdge0, triEdge1, ref code, ref u, ref v);
        }
        // The a entries form the symmetric 3x3 matrix of the quadratic in (t,u,v) and the b
        // entries its linear part; cof entries are cofactors used to invert it.
        Vector3 diff = p0 - origin;
        float a01 = -Vector3.Dot(dir, triEdge0);
        float a02 = -Vector3.Dot(dir, triEdge1);
        float a11 = triEdge0.sqrMagnitude;
        float a12 = Vector3.Dot(triEdge0, triEdge1);
        float a22 = triEdge1.sqrMagnitude;
        float b0 = -Vector3.Dot(diff, dir);
        float b1 = Vector3.Dot(diff, triEdge0);
        float b2 = Vector3.Dot(diff, triEdge1);
        float cof00 = a11 * a22 - a12 * a12;
        float cof01 = a02 * a12 - a01 * a22;
        float cof02 = a01 * a12 - a02 * a11;
        float det = a00 * cof00 + a01 * cof01 + a02 * cof02;
        float closestT = 0f;
        float closestU = 0f;
        float closestV = 0f;
        float sqrDist = 0f;
        float candidateSqrDist = 0f;
        float candidateT = 0f;
        float candidateU = 0f;
        float candidateV = 0f;
        Vector3 normal = Vector3.Cross(triEdge0, triEdge1);
        triNormal = normal;
        float normalDotDir = Vector3.Dot(normal, dir);
        // Compares the squared cosine between normal and dir with 1e-6; a smaller value means the
        // segment runs nearly parallel to the triangle plane and the 3x3 system is not solved.
        if (normalDotDir * normalDotDir >= 1E-06f * dir.sqrMagnitude * normal.sqrMagnitude)
        {
            float cof11 = a00 * a22 - a02 * a02;
            float cof12 = a02 * a01 - a00 * a12;
            float cof22 = a00 * a11 - a01 * a01;
            // A zero determinant yields zero parameters rather than a division by zero.
            float invDet = (det == 0f) ? 0f : (1f / det);
            float rhs0 = -b0 * invDet;
            float rhs1 = -b1 * invDet;
            float rhs2 = -b2 * invDet;
            // The inverse is symmetric, so cof01, cof02 and cof12 serve on both sides of the
            // diagonal.
            closestT = cof00 * rhs0 + cof01 * rhs1 + cof02 * rhs2;
            closestU = cof01 * rhs0 + cof11 * rhs1 + cof12 * rhs2;
            closestV = cof02 * rhs0 + cof12 * rhs1 + cof22 * rhs2;
            // The branches sort the solution by t below 0, within [0,1] or above 1, then by u, v
            // and u+v against the triangle's bounds.
            if (closestT < 0f)
            {
                if (closestU + closestV <= 1f)
                {
                    if (closestU < 0f)
                    {
                        if (closestV < 0f)
                        {
                            // Both u and v are negative, so edges triEdge1 (u=0) and triEdge0
                            // (v=0) are measured and the nearer kept.
                            sqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge1, ref closestT, ref closestV);
                            closestU = 0f;
                            candidateSqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge0, ref candidateT, ref candidateU);
                            candidateV = 0f;
                            UpdateClosestDistance(candidateSqrDist, candidateT, candidateU, candidateV, ref sqrDist, ref closestT, ref closestU, ref closestV);
                        }
                        else
                        {
                            sqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge1, ref closestT, ref closestV);
                            closestU = 0f;
                        }
                        // With t below 0 the segment start is also tested against the whole
                        // triangle, with t set to 0.
                        candidateSqrDist = GetClosestPoint2TriangleSquared(origin, p0, triEdge0, triEdge1, ref code, ref candidateU, ref candidateV);
                        candidateT = 0f;
                        UpdateClosestDistance(candidateSqrDist, candidateT, candidateU, candidateV, ref sqrDist, ref closestT, ref closestU, ref closestV);
                    }
                    else if (closestV < 0f)
                    {
                        sqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge0, ref closestT, ref closestU);
                        closestV = 0f;
                        candidateSqrDist = GetClosestPoint2TriangleSquared(origin, p0, triEdge0, triEdge1, ref code, ref candidateU, ref candidateV);
                        candidateT = 0f;
                        UpdateClosestDistance(candidateSqrDist, candidateT, candidateU, candidateV, ref sqrDist, ref closestT, ref closestU, ref closestV);
                    }
                    else
                    {
                        sqrDist = GetClosestPoint2TriangleSquared(origin, p0, triEdge0, triEdge1, ref code, ref closestU, ref closestV);
                        closestT = 0f;
                    }
                }
                else
                {
                    if (closestU < 0f)
                    {
                        sqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge1, ref closestT, ref closestV);
                        closestU = 0f;
                        // The third edge runs from p0+triEdge0 to p0+triEdge1; its fraction v
                        // gives u = 1-v, so the point still equals p0 + u*triEdge0 + v*triEdge1.
                        Vector3 edgeOrigin = p0 + triEdge0;
                        Vector3 edgeExtent = triEdge1 - triEdge0;
                        candidateSqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, edgeOrigin, edgeExtent, ref candidateT, ref candidateV);
                        candidateU = 1f - candidateV;
                        UpdateClosestDistance(candidateSqrDist, candidateT, candidateU, candidateV, ref sqrDist, ref closestT, ref closestU, ref closestV);
                    }
                    else if (closestV < 0f)
                    {
                        sqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge0, ref closestT, ref closestU);
                        closestV = 0f;
                        Vector3 edgeOrigin = p0 + triEdge0;
                        Vector3 edgeExtent = triEdge1 - triEdge0;
                        candidateSqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, edgeOrigin, edgeExtent, ref candidateT, ref candidateV);
                        candidateU = 1f - candidateV;
                        UpdateClosestDistance(candidateSqrDist, candidateT, candidateU, candidateV, ref sqrDist, ref closestT, ref closestU, ref closestV);
                    }
                    else
                    {
                        Vector3 edgeOrigin = p0 + triEdge0;
                        Vector3 edgeExtent = triEdge1 - triEdge0;
                        sqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, edgeOrigin, edgeExtent, ref closestT, ref closestV);
                        closestU = 1f - closestV;
                    }
                    candidateSqrDist = GetClosestPoint2TriangleSquared(origin, p0, triEdge0, triEdge1, ref code, ref candidateU, ref candidateV);
                    candidateT = 0f;
                    UpdateClosestDistance(candidateSqrDist, candidateT, candidateU, candidateV, ref sqrDist, ref closestT, ref closestU, ref closestV);
                }
            }
            else if (closestT <= 1f)
            {
                if (closestU + closestV <= 1f)
                {
                    if (closestU < 0f)
                    {
                        if (closestV < 0f)
                        {
                            sqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge1, ref closestT, ref closestV);
                            closestU = 0f;
                            candidateSqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge0, ref candidateT, ref candidateU);
                            candidateV = 0f;
                            UpdateClosestDistance(candidateSqrDist, candidateT, candidateU, candidateV, ref sqrDist, ref closestT, ref closestU, ref closestV);
                        }
                        else
                        {
                            sqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge1, ref closestT, ref closestV);
                            closestU = 0f;
                        }
                    }
                    else if (closestV < 0f)
                    {
                        sqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge0, ref closestT, ref closestU);
                        closestV = 0f;
                    }
                    else
                    {
                        // Interior solution: the full quadratic is evaluated directly from the
                        // matrix entries.
                        sqrDist = closestT * (a00 * closestT + a01 * closestU + a02 * closestV + 2f * b0) + closestU * (a01 * closestT + a11 * closestU + a12 * closestV + 2f * b1) + closestV * (a02 * closestT + a12 * closestU + a22 * closestV + 2f * b2) + diff.sqrMagnitude;
                    }
                }
                else if (closestU < 0f)
                {
                    sqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge1, ref closestT, ref closestV);
                    closestU = 0f;
                    Vector3 edgeOrigin = p0 + triEdge0;
                    Vector3 edgeExtent = triEdge1 - triEdge0;
                    candidateSqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, edgeOrigin, edgeExtent, ref candidateT, ref candidateV);
                    candidateU = 1f - candidateV;
                    UpdateClosestDistance(candidateSqrDist, candidateT, candidateU, candidateV, ref sqrDist, ref closestT, ref closestU, ref closestV);
                }
                else if (closestV < 0f)
                {
                    sqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge0, ref closestT, ref closestU);
                    closestV = 0f;
                    Vector3 edgeOrigin = p0 + triEdge0;
                    Vector3 edgeExtent = triEdge1 - triEdge0;
                    candidateSqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, edgeOrigin, edgeExtent, ref candidateT, ref candidateV);
                    candidateU = 1f - candidateV;
                    UpdateClosestDistance(candidateSqrDist, candidateT, candidateU, candidateV, ref sqrDist, ref closestT, ref closestU, ref closestV);
                }
                else
                {
                    Vector3 edgeOrigin = p0 + triEdge0;
                    Vector3 edgeExtent = triEdge1 - triEdge0;
                    sqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, edgeOrigin, edgeExtent, ref closestT, ref closestV);
                    closestU = 1f - closestV;
                }
            }
            else if (closestU + closestV <= 1f)
            {
                if (closestU < 0f)
                {
                    if (closestV < 0f)
                    {
                        sqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge1, ref closestT, ref closestV);
                        closestU = 0f;
                        candidateSqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge0, ref candidateT, ref candidateU);
                        candidateV = 0f;
                        UpdateClosestDistance(candidateSqrDist, candidateT, candidateU, candidateV, ref sqrDist, ref closestT, ref closestU, ref closestV);
                    }
                    else
                    {
                        sqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge1, ref closestT, ref closestV);
                        closestU = 0f;
                    }
                    // With t above 1 the segment end, origin + dir, is tested against the triangle
                    // instead of the start, with t set to 1.
                    Vector3 segmentEnd = origin + dir;
                    candidateSqrDist = GetClosestPoint2TriangleSquared(segmentEnd, p0, triEdge0, triEdge1, ref code, ref candidateU, ref candidateV);
                    candidateT = 1f;
                    UpdateClosestDistance(candidateSqrDist, candidateT, candidateU, candidateV, ref sqrDist, ref closestT, ref closestU, ref closestV);
                }
                else if (closestV < 0f)
                {
                    sqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge0, ref closestT, ref closestU);
                    closestV = 0f;
                    Vector3 segmentEnd = origin + dir;
                    candidateSqrDist = GetClosestPoint2TriangleSquared(segmentEnd, p0, triEdge0, triEdge1, ref code, ref candidateU, ref candidateV);
                    candidateT = 1f;
                    UpdateClosestDistance(candidateSqrDist, candidateT, candidateU, candidateV, ref sqrDist, ref closestT, ref closestU, ref closestV);
                }
                else
                {
                    Vector3 segmentEnd = origin + dir;
                    sqrDist = GetClosestPoint2TriangleSquared(segmentEnd, p0, triEdge0, triEdge1, ref code, ref closestU, ref closestV);
                    closestT = 1f;
                }
            }
            else
            {
                if (closestU < 0f)
                {
                    sqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge1, ref closestT, ref closestV);
                    closestU = 0f;
                    Vector3 edgeOrigin = p0 + triEdge0;
                    Vector3 edgeExtent = triEdge1 - triEdge0;
                    candidateSqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, edgeOrigin, edgeExtent, ref candidateT, ref candidateV);
                    candidateU = 1f - candidateV;
                    UpdateClosestDistance(candidateSqrDist, candidateT, candidateU, candidateV, ref sqrDist, ref closestT, ref closestU, ref closestV);
                }
                else if (closestV < 0f)
                {
                    sqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge0, ref closestT, ref closestU);
                    closestV = 0f;
                    Vector3 edgeOrigin = p0 + triEdge0;
                    Vector3 edgeExtent = triEdge1 - triEdge0;
                    candidateSqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, edgeOrigin, edgeExtent, ref candidateT, ref candidateV);
                    candidateU = 1f - candidateV;
                    UpdateClosestDistance(candidateSqrDist, candidateT, candidateU, candidateV, ref sqrDist, ref closestT, ref closestU, ref closestV);
                }
                else
                {
                    Vector3 edgeOrigin = p0 + triEdge0;
                    Vector3 edgeExtent = triEdge1 - triEdge0;
                    sqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, edgeOrigin, edgeExtent, ref closestT, ref closestV);
                    closestU = 1f - closestV;
                }
                Vector3 segmentEnd = origin + dir;
                candidateSqrDist = GetClosestPoint2TriangleSquared(segmentEnd, p0, triEdge0, triEdge1, ref code, ref candidateU, ref candidateV);
                candidateT = 1f;
                UpdateClosestDistance(candidateSqrDist, candidateT, candidateU, candidateV, ref sqrDist, ref closestT, ref closestU, ref closestV);
            }
        }
        else
        {
            // Parallel case: all three edges and both segment endpoints are measured, and the
            // smallest of the five wins.
            sqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge0, ref closestT, ref closestU);
            closestV = 0f;
            candidateSqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, p0, triEdge1, ref candidateT, ref candidateV);
            candidateU = 0f;
            UpdateClosestDistance(candidateSqrDist, candidateT, candidateU, candidateV, ref sqrDist, ref closestT, ref closestU, ref closestV);
            Vector3 edgeOrigin = p0 + triEdge0;
            Vector3 edgeExtent = triEdge1 - triEdge0;
            candidateSqrDist = GetDistanceOfSegment2SegmentSquared(origin, dir, edgeOrigin, edgeExtent, ref candidateT, ref candidateV);
            candidateU = 1f - candidateV;
            UpdateClosestDistance(candidateSqrDist, candidateT, candidateU, candidateV, ref sqrDist, ref closestT, ref closestU, ref closestV);
            candidateSqrDist = GetClosestPoint2TriangleSquared(origin, p0, triEdge0, triEdge1, ref code, ref candidateU, ref candidateV);
            candidateT = 0f;
            UpdateClosestDistance(candidateSqrDist, candidateT, candidateU, candidateV, ref sqrDist, ref closestT, ref closestU, ref closestV);
            Vector3 segmentEnd = origin + dir;
            candidateSqrDist = GetClosestPoint2TriangleSquared(segmentEnd, p0, triEdge0, triEdge1, ref code, ref candidateU, ref candidateV);
            candidateT = 1f;
            UpdateClosestDistance(candidateSqrDist, candidateT, candidateU, candidateV, ref sqrDist, ref closestT, ref closestU, ref closestV);
        }
        t = closestT;
        u = closestU;
        v = closestV;
        // Clamps rounding noise below zero, as in the segment-segment helper.
        return Mathf.Max(0f, sqrDist);
    }

    /// <summary>
    /// Returns the point on triangle abc nearest to segment linePointA-linePointB and writes the
    /// matching segment point to closestPoint. If the segment crosses the triangle, both are the
    /// crossing point; otherwise the closest edge-to-segment pair competes with each endpoint's
    /// nearest triangle point.
    /// </summary>
    public static Vector3 GetClosestPoint(Vector3 linePointA, Vector3 linePointB, Vector3 a, Vector3 b, Vector3 c, out Vector3 closestPoint)
    {
        float triU;
        float triV;
        float lineT = IntersectLineTri(linePointA, linePointB - linePointA, a, b, c, out triU, out triV);
        // IntersectLineTri measures lineT along the full segment vector, so 0 to 1 means the
        // crossing lies between the endpoints; it returns infinity on a miss, which fails this
        // test.
        if (lineT >= 0f && lineT <= 1f)
        {
            closestPoint = (1f - lineT) * linePointA + lineT * linePointB;
            return a + ((b - a) * triU + (c - a) * triV);
        }
        float edgeU;
        float edgeV;
        float edgeLineT;
        Vector3 edgePoint = ClosestPointToTriangleEdge(linePointA, linePointB, a, b, c, out edgeU, out edgeV, out edgeLineT);
        Vector3 pointNearA = ClosestPoint(a, b, c, linePointA);
        Vector3 pointNearB = ClosestPoint(a, b, c, linePointB);
        Vector3 edgeLinePoint = GetPoint(linePointA, linePointB, edgeLineT);
        float edgeSqrDist = (edgePoint - edgeLinePoint).sqrMagnitude;
        float sqrDistA = (pointNearA - linePointA).sqrMagnitude;
        float sqrDistB = (pointNearB - linePointB).sqrMagnitude;
        // Ties favour the edge candidate, then endpoint A over endpoint B.
        if (edgeSqrDist <= sqrDistA && edgeSqrDist <= sqrDistB)
        {
            closestPoint = edgeLinePoint;
            return edgePoint;
        }
        if (sqrDistA <= sqrDistB)
        {
            closestPoint = linePointA;
            return pointNearA;
        }
        closestPoint = linePointB;
        return pointNearB;
    }

    /// <summary>
    /// Measures the segment against each triangle edge and returns the nearest edge point. u and v
    /// are the barycentric weights of a and b for that point, and d is its parameter along the
    /// segment.
    /// </summary>
    public static Vector3 ClosestPointToTriangleEdge(Vector3 linePointA, Vector3 linePointB, Vector3 a, Vector3 b, Vector3 c, out float u, out float v, out float d)
    {
        float tAB;
        float lineTAB;
        // This ClosestPoint overload returns the point on its first segment, here the triangle
        // edge, and writes the segment-side parameter to its second out value.
        Vector3 pointAB = ClosestPoint(a, b, linePointA, linePointB, out tAB, out lineTAB);
        float tBC;
        float lineTBC;
        float tCA;
        Vector3 pointBC = ClosestPoint(b, c, linePointA, linePointB, out tBC, out lineTBC);
        Vector3 pointCA = ClosestPoint(c, a, linePointA, linePointB, out tCA, out float lineTCA);
        Vector3 linePointAB = GetPoint(linePointA, linePointB, lineTAB);
        Vector3 linePointBC = GetPoint(linePointA, linePointB, lineTBC);
        Vector3 linePointCA = GetPoint(linePointA, linePointB, lineTCA);
        float sqrDistAB = (pointAB - linePointAB).sqrMagnitude;
        float sqrDistBC = (pointBC - linePointBC).sqrMagnitude;
        float sqrDistCA = (pointCA - linePointCA).sqrMagnitude;
        // Ties favour edge ab, then bc.
        if (sqrDistAB <= sqrDistBC && sqrDistAB <= sqrDistCA)
        {
            Vector3 uvwAB = BarycentricUVW(a, b, c, pointAB);
            u = uvwAB.x;
            v = uvwAB.y;
            d = lineTAB;
            return pointAB;
        }
        if (sqrDistBC <= sqrDistCA)
        {
            Vector3 uvwBC = BarycentricUVW(a, b, c, pointBC);
            u = uvwBC.x;
            v = uvwBC.y;
            d = lineTBC;
            return pointBC;
        }
        Vector3 uvwCA = BarycentricUVW(a, b, c, pointCA);
        u = uvwCA.x;
        v = uvwCA.y;
        d = lineTCA;
        return pointCA;
    }

    /// <summary>
    /// Returns the barycentric weights (of a, of b, of c) of point by comparing 2D areas in the
    /// coordinate plane where the normal has its largest component, which keeps the divisor as
    /// large as possible. Example a=(0,0,0), b=(1,0,0), c=(0,1,0), point (0.25,0.25,0): the z
    /// branch gives nu=0.5, nv=0.25, so the result is (0.5,0.25,0.25).
    /// </summary>
    public static Vector3 BarycentricUVW(Vector3 a, Vector3 b, Vector3 c, Vector3 point)
    {
        Vector3 normal = Vector3.Cross(b - a, c - a);
        float nu;
        float nv;
        float ood;
        float absX = Mathf.Abs(normal.x);
        float absY = Mathf.Abs(normal.y);
        float absZ = Mathf.Abs(normal.z);
        if (absX >= absY && absX >= absZ)
        {
            nu = TriArea2D(point.y, point.z, b.y, b.z, c.y, c.z);
            nv = TriArea2D(point.y, point.z, c.y, c.z, a.y, a.z);
            ood = 1f / normal.x;
        }
        else if (absY >= absZ)
        {
            nu = TriArea2D(point.x, point.z, b.x, b.z, c.x, c.z);
            nv = TriArea2D(point.x, point.z, c.x, c.z, a.x, a.z);
            // Projecting onto the x-z plane reverses the winding compared with normal.y, so the
            // divisor is negated to keep the ratio's sign right.
            ood = 1f / -normal.y;
        }
        else
        {
            nu = TriArea2D(point.x, point.y, b.x, b.y, c.x, c.y);
            nv = TriArea2D(point.x, point.y, c.x, c.y, a.x, a.y);
            ood = 1f / normal.z;
        }
        float u = nu * ood;
        float v = nv * ood;
        float w = 1f - u - v;
        return new Vector3(u, v, w);
    }

    /// <summary>
    /// Twice the signed area of a 2D triangle, positive for counterclockwise order. Example (0,0),
    /// (1,0), (0,1) gives 1.
    /// </summary>
    public static float TriArea2D(float x1, float y1, float x2, float y2, float x3, float y3)
    {
        return (x1 - x2) * (y2 - y3) - (x2 - x3) * (y1 - y2);
    }

    /// <summary>
    /// Finds the closest parameters of two segments, writes them to t and s, and returns the
    /// distance itself rather than its square.
    /// </summary>
    public static float Distance(Vector3 lineA0, Vector3 lineB0, Vector3 lineA1, Vector3 lineB1, ref float t, ref float s)
    {
        ClosestPoint(lineA0, lineB0, lineA1, lineB1, out t, out s);
        Vector3 point0 = GetPoint(lineA0, lineB0, t);
        Vector3 point1 = GetPoint(lineA1, lineB1, s);
        return (point0 - point1).magnitude;
    }

    /// <summary>
    /// Linear interpolation without clamping, so d outside [0,1] extends past the endpoints.
    /// Example d=0.25 gives 0.75*lineA + 0.25*lineB.
    /// </summary>
    public static Vector3 GetPoint(Vector3 lineA, Vector3 lineB, float d)
    {
        return (1f - d) * lineA + d * lineB;
    }

    /// <summary>
    /// Intersects the infinite line linePointA + t*lineDir with triangle abc and returns t, which
    /// may be negative or above 1. u and v are the weights of b and c; a near-zero determinant
    /// (line parallel to the plane) or weights outside the triangle by more than the tolerance
    /// return positive infinity.
    /// </summary>
    public static float IntersectLineTri(Vector3 linePointA, Vector3 lineDir, Vector3 a, Vector3 b, Vector3 c, out float u, out float v)
    {
        // Out values must be set before the early returns; on a rejection after u is computed, u
        // keeps that rejected value.
        u = 0f;
        v = 0f;
        Vector3 edge1 = b - a;
        Vector3 edge2 = c - a;
        Vector3 pvec = Vector3.Cross(lineDir, edge2);
        float det = Vector3.Dot(edge1, pvec);
        if (Mathf.Abs(det) <= ZERO_TOLERANCE)
        {
            return float.PositiveInfinity;
        }
        float invDet = 1f / det;
        Vector3 tvec = linePointA - a;
        u = Vector3.Dot(tvec, pvec) * invDet;
        if (u < -ZERO_TOLERANCE || u > 1f + ZERO_TOLERANCE)
        {
            return float.PositiveInfinity;
        }
        Vector3 qvec = Vector3.Cross(tvec, edge1);
        v = Vector3.Dot(lineDir, qvec) * invDet;
        if (v < -ZERO_TOLERANCE || u + v > 1f + ZERO_TOLERANCE)
        {
            return float.PositiveInfinity;
        }
        return Vector3.Dot(edge2, qvec) * invDet;
    }

    /// <summary>
    /// Closest points between segments lineA0-lineB0 and lineA1-lineB1. d and d2 are fractions
    /// along each, and every path returns the point on the first segment. The infinite-line
    /// solution is used when both fractions are in range; otherwise endpoints are clamped and
    /// reprojected.
    /// </summary>
    public static Vector3 ClosestPoint(Vector3 lineA0, Vector3 lineB0, Vector3 lineA1, Vector3 lineB1, out float d, out float d2)
    {
        Vector3 dir0 = lineB0 - lineA0;
        Vector3 dir1 = lineB1 - lineA1;
        ClosestPointLineLine(lineA0, dir0, lineA1, dir1, out d, out d2);
        if (d >= 0f && d <= 1f && d2 >= 0f && d2 <= 1f)
        {
            return lineA0 + d * dir0;
        }
        // Only the first fraction is valid: the second is clamped to the end on the side its sign
        // points to, and that endpoint is reprojected onto the first segment, which also
        // recomputes d.
        if (d >= 0f && d <= 1f)
        {
            Vector3 end1;
            if (d2 < 0f)
            {
                d2 = 0f;
                end1 = lineA1;
            }
            else
            {
                d2 = 1f;
                end1 = lineB1;
            }
            return ClosestPoint(lineA0, lineB0, ref end1, ref d);
        }
        // Only the second fraction is valid: the first segment's endpoint is fixed and projected
        // onto the second segment to update d2; that endpoint is itself the returned point.
        if (d2 >= 0f && d2 <= 1f)
        {
            Vector3 end0;
            if (d < 0f)
            {
                d = 0f;
                end0 = lineA0;
            }
            else
            {
                d = 1f;
                end0 = lineB0;
            }
            ClosestPoint(lineA1, lineB1, ref end0, ref d2);
            return end0;
        }
        // Both fractions are out of range: each segment's chosen endpoint is projected onto the
        // other segment and the closer pair wins. When ClosestPointLineLine returns infinity for a
        // degenerate segment, this branch uses both B endpoints.
        Vector3 corner0;
        if (d < 0f)
        {
            corner0 = lineA0;
            d = 0f;
        }
        else
        {
            corner0 = lineB0;
            d = 1f;
        }
        Vector3 corner1;
        if (d2 < 0f)
        {
            corner1 = lineA1;
            d2 = 0f;
        }
        else
        {
            corner1 = lineB1;
            d2 = 1f;
        }
        float t0 = 0f;
        float t1 = 0f;
        Vector3 closest0 = ClosestPoint(lineA0, lineB0, ref corner1, ref t0);
        Vector3 closest1 = ClosestPoint(lineA1, lineB1, ref corner0, ref t1);
        if ((closest0 - corner1).sqrMagnitude <= (closest1 - corner0).sqrMagnitude)
        {
            d = t0;
            return closest0;
        }
        d2 = t1;
        return corner0;
    }

    /// <summary>
    /// Solves for the parameters of the closest points on the infinite lines v0 + d*v10 and v2 +
    /// d2*v32. Both stay positive infinity if either direction is within the tolerance of zero.
    /// </summary>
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
        Vector3 p13 = v0 - v2;
        float d1343 = Vector3.Dot(p13, v32);
        float d4321 = Vector3.Dot(v32, v10);
        float d4343 = Vector3.Dot(v32, v32);
        if (d4343 == 0f)
        {
            return;
        }
        float d1321 = Vector3.Dot(p13, v10);
        float d2121 = Vector3.Dot(v10, v10);
        float denom = d2121 * d4343 - d4321 * d4321;
        // Parallel lines give a zero denominator; d is then set to 0 and d2 becomes the projection
        // of v0 onto the second line.
        if (denom != 0f)
        {
            d = (d1343 * d4321 - d1321 * d4343) / denom;
        }
        else
        {
            d = 0f;
        }
        d2 = (d1343 + d * d4321) / d4343;
    }

    /// <summary>
    /// Projects point onto segment lineA-lineB, clamps the fraction to [0,1] into d and returns the
    /// point; point is passed by reference but not changed.
    /// </summary>
    public static Vector3 ClosestPoint(Vector3 lineA, Vector3 lineB, ref Vector3 point, ref float d)
    {
        Vector3 dir = lineB - lineA;
        d = Mathf.Clamp01(Vector3.Dot(point - lineA, dir) / dir.sqrMagnitude);
        return lineA + d * dir;
    }

    /// <summary>
    /// Same vertex-edge-face region tests as GetClosestPoint2Triangle but returns only the point,
    /// so changes to one should be mirrored in the other.
    /// </summary>
    public static Vector3 ClosestPoint(Vector3 a, Vector3 b, Vector3 c, Vector3 p)
    {
        Vector3 ab = b - a;
        Vector3 ac = c - a;
        Vector3 ap = p - a;
        float d1 = Vector3.Dot(ab, ap);
        float d2 = Vector3.Dot(ac, ap);
        if (d1 <= 0f && d2 <= 0f)
        {
            return a;
        }
        Vector3 bp = p - b;
        float d3 = Vector3.Dot(ab, bp);
        float d4 = Vector3.Dot(ac, bp);
        if (d3 >= 0f && d4 <= d3)
        {
            return b;
        }
        float vc = d1 * d4 - d3 * d2;
        if (vc <= 0f && d1 >= 0f && d3 <= 0f)
        {
            float t01 = d1 / (d1 - d3);
            return a + t01 * ab;
        }
        Vector3 cp = p - c;
        float d5 = Vector3.Dot(ab, cp);
        float d6 = Vector3.Dot(ac, cp);
        if (d6 >= 0f && d5 <= d6)
        {
            return c;
        }
        float vb = d5 * d2 - d1 * d6;
        if (vb <= 0f && d2 >= 0f && d6 <= 0f)
        {
            float t20 = d2 / (d2 - d6);
            return a + t20 * ac;
        }
        float va = d3 * d6 - d5 * d4;
        if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f)
        {
            float t12 = (d4 - d3) / (d4 - d3 + d5 - d6);
            return b + t12 * (c - b);
        }
        float denom = 1f / (va + vb + vc);
        float v = vb * denom;
        float w = vc * denom;
        return a + ab * v + ac * w;
    }

    /// <summary>
    /// Approximates 1/sqrt(x) from the float's bit pattern followed by one refinement step. Each
    /// call allocates byte arrays through BitConverter.
    /// </summary>
    public static float InverseSqrtFast(float x)
    {
        float xHalf = 0.5f * x;
        byte[] bytes = BitConverter.GetBytes(x);
        int bits = BitConverter.ToInt32(bytes, 0);
        // Integer arithmetic on the bit pattern, read back as a float, supplies the starting value
        // for the refinement.
        int approxBits = 1597463174 - (bits >> 1);
        bytes = BitConverter.GetBytes(approxBits);
        x = BitConverter.ToSingle(bytes, 0);
        // One Newton–Raphson step for y = 1/sqrt(x): y * (1.5 - 0.5*x*y*y). The result stays
        // approximate.
        x *= 1.5f - xHalf * x * x;
        return x;
    }

    /// <summary>
    /// Reinterprets the bits of an int as a float through a byte array.
    /// </summary>
    private static float intBitsToFloat(int i)
    {
        byte[] bytes = BitConverter.GetBytes(i);
        return BitConverter.ToSingle(bytes, 0);
    }

    /// <summary>
    /// Reinterprets the bits of a float as an int through a byte array.
    /// </summary>
    private static int floatToIntBits(float x)
    {
        byte[] bytes = BitConverter.GetBytes(x);
        return BitConverter.ToInt32(bytes, 0);
    }

    /// <summary>
    /// Since va * 1/sqrt(va) = sqrt(va), this gives an approximate square root; for example 9 gives
    /// roughly 3.
    /// </summary>
    public static float SqrtFast(float va)
    {
        return InverseSqrtFast(va) * va;
    }

    /// <summary>
    /// Scales the vector in place by the approximate inverse of its length, so the result is only
    /// near unit length.
    /// </summary>
    public static void NormalizedFast(ref Vector3 va)
    {
        float x = va.x;
        float y = va.y;
        float z = va.z;
        float sqrMagnitude = x * x + y * y + z * z;
        float invLength = InverseSqrtFast(sqrMagnitude);
        va.x = x * invLength;
        va.y = y * invLength;
        va.z = z * invLength;
    }

    /// <summary>
    /// Approximate length as squared length times its approximate inverse square root, the same as
    /// SqrtFast of the squared length.
    /// </summary>
    public static float MagnitudeFast(Vector3 va)
    {
        float x = va.x;
        float y = va.y;
        float z = va.z;
        float sqrMagnitude = x * x + y * y + z * z;
        return InverseSqrtFast(sqrMagnitude) * sqrMagnitude;
    }

    /// <summary>
    /// Same computation as SqrtFast; va must already be a squared length.
    /// </summary>
    public static float MagnitudeFastBySqr(float va)
    {
        return InverseSqrtFast(va) * va;
    }

    /// <summary>
    /// The second argument must be the squared length of va, since its inverse square root is the
    /// scale factor; passing it avoids recomputing that length.
    /// </summary>
    public static void NormalizedFastBySqr(ref Vector3 va, float sqrt)
    {
        float invLength = InverseSqrtFast(sqrt);
        va.x *= invLength;
        va.y *= invLength;
        va.z *= invLength;
    }
}
