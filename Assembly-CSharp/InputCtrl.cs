/*
 * Keeps held-state flags for the right mouse button and the W, S, A, D, Q and E keys, turning
 * Unity's one-frame down and up events into booleans that stay true until release. Other scripts
 * read them through the lazily created singleton.
 */
using UnityEngine;

public class InputCtrl : MonoBehaviour {
    
    public  bool mouse_button_down1=false;
    private static InputCtrl mInstance;

    public bool KeyPress_W;
    public bool KeyPress_S;
    public bool KeyPress_A;
    public bool KeyPress_D;
    public bool KeyPress_Q;
    public bool KeyPress_E;

    /// <summary>
    /// Creates a GameObject that survives scene loads and carries this component when none is
    /// registered yet, so the first caller always gets a working instance.
    /// </summary>
    public static InputCtrl GetInstance()
    {
        if (mInstance == null)
        {
            GameObject obj = new GameObject("InputCtrl");
            DontDestroyOnLoad(obj);
            mInstance = obj.AddComponent<InputCtrl>();
        }
        return mInstance;
    }

    public void Start()
    {
        // An instance placed in a scene replaces the registered one once it starts.
        mInstance = this;
    }

    /// <summary>
    /// Calling this more than once in a frame gives the same flags, because down and up events are
    /// reported for the whole frame.
    /// </summary>
    public void Update()
    {
        if (Input.GetMouseButtonDown(1))
        {
            mouse_button_down1 = true;

        }
        if (Input.GetMouseButtonUp(1))
        {
            mouse_button_down1 = false;
        }

        if (Input.GetKeyDown(KeyCode.W))
        {
            KeyPress_W = true;
        }

        if (Input.GetKeyUp(KeyCode.W))
        {
            KeyPress_W = false;
        }

        if (Input.GetKeyDown(KeyCode.S))
        {
            KeyPress_S = true;
        }

        if (Input.GetKeyUp(KeyCode.S))
        {
            KeyPress_S = false;
        }

        if (Input.GetKeyDown(KeyCode.A))
        {
            KeyPress_A = true;
        }

        if (Input.GetKeyUp(KeyCode.A))
        {
            KeyPress_A = false;
        }

        if (Input.GetKeyDown(KeyCode.D))
        {
            KeyPress_D = true;
        }

        if (Input.GetKeyUp(KeyCode.D))
        {
            KeyPress_D = false;
        }

        if (Input.GetKeyDown(KeyCode.Q))
        {
            KeyPress_Q = true;
        }

        if (Input.GetKeyUp(KeyCode.Q))
        {
            KeyPress_Q = false;
        }

        if (Input.GetKeyDown(KeyCode.E))
        {
            KeyPress_E = true;
        }

        if (Input.GetKeyUp(KeyCode.E))
        {
            KeyPress_E = false;
        }
    }

}
