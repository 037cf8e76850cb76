/*
 * Free-flying camera control. While the right mouse button is held, mouse movement turns this
 * object's transform, and the W, S, A, D, E and Q flags from InputCtrl move the main camera
 * forward, back, left, right, up and down along its own axes. Key state comes from the InputCtrl
 * singleton, which Update also drives directly before reading it.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/Mouse Look")]
public class MouseLook : MonoBehaviour {
	public enum RotationAxes { MouseXAndY = 0, MouseX = 1, MouseY = 2 }
	public RotationAxes axes = RotationAxes.MouseXAndY;
	public float sensitivityX = 10F;
	public float sensitivityY = 10F;
	
	public float minimumX = -360F;
	public float maximumX = 360F;
	
	public float minimumY = -180F;
	public float maximumY = 180F;

    public float camera_move_speed = 50f;
	/// <summary>
	/// Accumulated pitch in degrees, kept separately and clamped so it stays within minimumY to
	/// maximumY.
	/// </summary>
	private float rotationY = 0F;
    
	public void Update ()
	{
        InputCtrl.GetInstance().Update();

		if (InputCtrl.GetInstance().mouse_button_down1)
		{
			if (axes == RotationAxes.MouseXAndY)
			{
				// Yaw builds on the current angle while pitch uses the stored total. A Mouse Y of
				// 0.5 with sensitivity 10 adds 5 degrees, and the sign is flipped because a
				// positive X Euler angle tilts the view downward.
				float rotationX = transform.localEulerAngles.y + Input.GetAxis("Mouse X") * sensitivityX;
				
				rotationY += Input.GetAxis("Mouse Y") * sensitivityY;
				rotationY = Mathf.Clamp (rotationY, minimumY, maximumY);
				
				transform.localEulerAngles = new Vector3(-rotationY, rotationX, 0);
			}
			else if (axes == RotationAxes.MouseX)
			{
				transform.Rotate(0, Input.GetAxis("Mouse X") * sensitivityX, 0);
			}
			else
			{
				rotationY += Input.GetAxis("Mouse Y") * sensitivityY;
				rotationY = Mathf.Clamp (rotationY, minimumY, maximumY);
				
				transform.localEulerAngles = new Vector3(-rotationY, transform.localEulerAngles.y, 0);
			}
		}

        if (InputCtrl.GetInstance().KeyPress_W)
        {
            // Moves Camera.main, not this transform. At speed 50 and a 0.02 second frame it
            // travels 1 unit, so the speed is in units per second.
            Transform tf = Camera.main.transform;
            
            // TransformDirection turns the camera's local forward into world space, so movement
            // follows the way the camera faces.
            Vector3 _forward = tf.TransformDirection(Vector3.forward);
            _forward.Normalize();
            tf.position += _forward*camera_move_speed*Time.deltaTime;
        }

        if (InputCtrl.GetInstance().KeyPress_S)
        {
            Transform tf = Camera.main.transform;

            Vector3 _forward = tf.TransformDirection(Vector3.back);
            _forward.Normalize();
            tf.position += _forward * camera_move_speed * Time.deltaTime;
        }

        if (InputCtrl.GetInstance().KeyPress_A)
        {
            Transform tf = Camera.main.transform;

            Vector3 _forward = tf.TransformDirection(Vector3.left);
            _forward.Normalize();
            tf.position += _forward * camera_move_speed * Time.deltaTime;
        }

        if (InputCtrl.GetInstance().KeyPress_D)
        {
            Transform tf = Camera.main.transform;

            Vector3 _forward = tf.TransformDirection(Vector3.right);
            _forward.Normalize();
            tf.position += _forward * camera_move_speed * Time.deltaTime;
        }

        if (InputCtrl.GetInstance().KeyPress_E)
        {
            Transform tf = Camera.main.transform;

            Vector3 _forward = tf.TransformDirection(Vector3.up);
            _forward.Normalize();
            tf.position += _forward * camera_move_speed * Time.deltaTime;
        }

        if (InputCtrl.GetInstance().KeyPress_Q)
        {
            Transform tf = Camera.main.transform;

            Vector3 _forward = tf.TransformDirection(Vector3.down);
            _forward.Normalize();
            tf.position += _forward * camera_move_speed * Time.deltaTime;
        }
    }
	
	public void Start ()
	{
		// Make the rigid body not change rotation
		if (GetComponent<Rigidbody>())
			GetComponent<Rigidbody>().freezeRotation = true;
	}
}
