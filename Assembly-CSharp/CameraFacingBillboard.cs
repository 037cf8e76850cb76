/*
 * Turns the object each frame to face the camera around the vertical axis only, and fetches
 * Camera.main again while no camera is held.
 */
using UnityEngine;

public class CameraFacingBillboard : MonoBehaviour
{
    //カメラ
    Camera cameraToLookAt;

    //目線の先
    private Vector3 pos;

    //y軸を固定する。
    private Vector3 rotate_pos;

    void Start()
    {
        cameraToLookAt = Camera.main;
    }

    //本当はLateUpdateがいいらしい
    void Update()
    {
        // The look target gets the camera's x and z but the object's height: with the object at
        // (0,0,0) and the camera at (3,2,4), it becomes (3,0,4), so LookAt turns only about y.
        if (cameraToLookAt != null && cameraToLookAt.transform != null)
        {
            //ビルボードからカメラへの方向ベクトルpを作成
            pos = cameraToLookAt.transform.position - transform.position;

            //x軸の回転を遮断
            pos.x = 0;

            //z軸の回転を遮断
            pos.z = 0;

            //カメラのポジションからｐを引くことで、y軸に固定された回転ベクトルを作成。
            rotate_pos = cameraToLookAt.transform.position - pos;

            //実行
            transform.LookAt(rotate_pos);
        }
        else
        {
            //せっかくカメラを取得できなかったので再度カメラを取得してくる
            cameraToLookAt = Camera.main;
        }
    }
}
