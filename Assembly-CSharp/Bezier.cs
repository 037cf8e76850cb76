/*
 * Samples a cubic Bezier curve into an array of points, placed relative to this object's world
 * position. CalculatePath adds transform.position to the four control fields and passes them to
 * GetPoints in curve order: start, startTangent, endTangent, end. It then stores the result in
 * pathPoints with duplicates removed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Bezier : MonoBehaviour
{
    public Vector3 startPoint = new Vector3(-5, 0, 0);
    public Vector3 endPoint = new Vector3(5, 0, 0);
    public Vector3 startTangent = new Vector3(-2, 0, 0);
    public Vector3 endTangent = new Vector3(2, 0, 0);
    public float pathDetail = 5;
    private Vector3[] pathPoints;


    public void CalculatePath()
    {
        List<Vector3> PointsList = new List<Vector3> { };
        var worldPosition = transform.position;
        PointsList.AddRange(GetPoints(worldPosition + startPoint, worldPosition + startTangent, worldPosition + endTangent, worldPosition + endPoint, pathDetail));
        // Distinct drops only points that are exactly equal, such as those produced when all four
        // control points coincide.
        pathPoints = PointsList.Distinct().ToArray();
    }


    /// <summary>
    /// Evaluates the cubic in Bernstein form at evenly spaced t. With detail 5, steps is 50, which
    /// gives 51 points running from t = 0 (exactly p0) to t = 1 (exactly p3).
    /// </summary>
    List<Vector3> GetPoints(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float detail)
    {
        List<Vector3> PointsList = new List<Vector3> { };

        float steps = detail * 10f;

        for (int i = 0; i <= steps; i++)
        {
            float t = i / steps;
            float tInverse = 1 - t;

            Vector3 bezierPoint = Vector3.zero;

            // p0
            bezierPoint += p0 * tInverse * tInverse * tInverse;

            // p1
            bezierPoint += p1 * t * 3 * tInverse * tInverse;

            // p2
            bezierPoint += p2 * 3 * t * t * tInverse;

            // p3
            bezierPoint += p3 * t * t * t;

            PointsList.Add(bezierPoint);
        }

        return PointsList;
    }
}
