/*
 * MonoBehaviour component holding a single Texture2D reference, set in the inspector.
 */
using UnityEngine;

public class MonoBehaviourHelp : MonoBehaviour {

    public Texture2D tex;
}
