/*
 * Spins a model about the world Y axis, either by a constant amount each frame or by dragging
 * horizontally with the left mouse button, acting on mRotateObj when it is set and on this
 * GameObject otherwise.
 */
using UnityEngine;

public class ModelRotateHelp : MonoBehaviour
{
    public GameObject mRotateObj;
    /// <summary>
    /// Degrees added per frame, not scaled by frame time.
    /// </summary>
    public float mRotateSpeed = 2f;
    private float mLastMouseLocationX;
    public bool mSwitch = true;

    private void Update()
    {
        if (this.gameObject != null)
        {
            GameObject rotateObj;
            if (mRotateObj != null)
            {
                rotateObj = mRotateObj;
            }
            else
            {
                rotateObj = this.gameObject;
            }

            if (mSwitch)
            {
                rotateObj.transform.Rotate(new Vector3(0, mRotateSpeed, 0), Space.World);
            }

            float deltaX = 0;
            if (Input.GetMouseButton(0))
            {
                // Zero marks that no drag is in progress, so the first frame of a press yields a
                // delta of 0; dragging from 300 to 310 pixels then turns the object by -10
                // degrees.
                if (mLastMouseLocationX == 0)
                {
                    mLastMouseLocationX = Input.mousePosition.x;
                }

                deltaX = Input.mousePosition.x - mLastMouseLocationX;
                mLastMouseLocationX = Input.mousePosition.x;

                if (deltaX != 0)
                    rotateObj.transform.Rotate(new Vector3(0, -(deltaX), 0), Space.World);
            }
            else
            {
                mLastMouseLocationX = 0;
            }
        }
    }

    public void SetRotateSpeed(float speed)
    {
        mRotateSpeed = speed;
    }

    public void EnableRotate(bool flag)
    {
        mSwitch = flag;
    }

    public void SetRotateObject(GameObject obj)
    {
        mRotateObj = obj;
    }
}
