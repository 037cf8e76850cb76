/*
 * Each frame, writes the object's world-to-local matrix into a property block under a shader
 * property and applies it to the attached renderer.
 */
using UnityEngine;

public class Decals : MonoBehaviour
{
    private MaterialPropertyBlock props;
    private int _MatrixID;
    Transform cacheTrans;
    Renderer render;

    void Start ()
    {
        cacheTrans = transform;
        render = GetComponent<Renderer>();
        _MatrixID = Shader.PropertyToID("__WorldToObject");
        props = new MaterialPropertyBlock();
    }

    void Update ()
    {
        // Without a Renderer every update is skipped.
        if (render == null)
        {
            return;
        }
        
        props.SetMatrix(_MatrixID, cacheTrans.worldToLocalMatrix);
        render.SetPropertyBlock(props);
    }

}
