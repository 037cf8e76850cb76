using UnityEngine;

/// <summary>
/// Attaching this script to your UI camera will ensure that its size will always match the screen.
/// </summary>

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Orthographic Camera")]
public class UIOrthoCamera : MonoBehaviour
{
    Camera mCam;
    Transform mTrans;

    void Start ()
    {
        mCam = GetComponent<Camera>();
        mTrans = transform;
        mCam.orthographic = true;
    }

    void Update()
    {
        var y = mCam.rect.yMin * Screen.height;
        var h = mCam.rect.yMax * Screen.height;
        float orthographicSize = (h - y) * 0.5f * mTrans.lossyScale.y;

        if (!Mathf.Approximately(mCam.orthographicSize, orthographicSize))
        {
            mCam.orthographicSize = orthographicSize;
        }
    }
}
