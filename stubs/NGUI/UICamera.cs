// Stand-in of the game's NGUI fork: the UI event camera. There is no touch screen: the touch state
// is set by the host or a test, and events reach objects as NGUI sends them, by message (Notify).
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 pos;
        public Vector2 lastPos;
        public Vector2 delta;
        public GameObject last;
        public GameObject current;
        public GameObject pressed;
        public GameObject dragged;
    }

    public static BetterList<UICamera> list = new BetterList<UICamera>();
    public static List<MouseOrTouch> activeTouches = new List<MouseOrTouch>();
    public static MouseOrTouch currentTouch = null;
    public static int currentTouchID = -1;
    public static Vector2 lastEventPosition = Vector2.zero;

    public bool debug = false;
    /// <summary>The fork's camera that takes the touches for this UI camera (its own camera when unset).</summary>
    public Camera inputCamera;
    /// <summary>The fork's screen rectangle (x min, y min, x max, y max) this camera takes touches in.</summary>
    public Vector4 raycastRect = Vector4.zero;

    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go != null && go.activeInHierarchy) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }

    void OnEnable()
    {
        if (!list.Contains(this)) list.Add(this);
    }

    void OnDisable()
    {
        list.Remove(this);
    }
}
