/*
 * Takes a prefab's shared mesh and material for instanced drawing, and adds a property block and a
 * count.
 */
using UnityEngine;

public class RenderInstanceData
{
    public Material material;
    public Mesh mesh;
    public MaterialPropertyBlock mpb;
    public int count;

    public RenderInstanceData (GameObject prefab)
    {
        // A null prefab leaves mesh, material and mpb all null.
        if (prefab != null)
        {
            MeshFilter mf = prefab.GetComponent<MeshFilter>();
            if (mf != null) {
                mesh = mf.sharedMesh;
            }
            Renderer render = prefab.GetComponent<Renderer>();
            if (render != null)
            {
                material = render.sharedMaterial;
                // This changes the shared material itself, so every renderer that uses it gets
                // instancing.
                material.enableInstancing = true;
            }
            mpb = new MaterialPropertyBlock();
        }
    }
}
