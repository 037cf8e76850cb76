/*
 * Holds static Vector3 arrays shared by every user of the class; all start null and nothing here
 * fills them.
 */
using UnityEngine;

public class QingGongDebug : MonoBehaviour
{

    public static Vector3[] path = null;
    public static Vector3[] line = null;
    public static Vector3[] co = null;
    public static Vector3[] endPos = null;
    public static Vector3[] startPos1 = null;
    public static Vector3[] startPos2 = null;
    public static Vector3[] p = null;
    public static Vector3[] n = null;

    void Start()
    {

    }

}
