/*
 * Sends a custom light and a planar projection setup to shaders as global values. Awake creates a
 * ProjectionPlane at the object's position if none is assigned, then calls ApplyUniform. Update is
 * empty, so field changes reach shaders only when ApplyUniform is called again. The plane normal
 * is its rotation applied to up, and the projection direction is projRotation applied to down.
 */
using UnityEngine;

// config scene model render light in runtime
[ExecuteInEditMode]
[DisallowMultipleComponent]
public class SceneModelLightT15 : MonoBehaviour
{
    public ProjectionPlane projectionPlane;
  public Quaternion projRotation = Quaternion.identity;
  public Color projCol = Color.black;
  public float lightIntensity = 1;
  public Color lightCol = Color.white;
  public float sceneModelSaturation = 1;
  public float sceneModelContrast = 1;

  public Vector3 projDir {
    get {
      // With the identity rotation this is (0,-1,0), straight down.
      return projRotation * Vector3.down;
    }
  }

  public Vector3 lightDir {
    get {
      return transform.rotation * Vector3.forward;
    }
  }

    #region Life cycle

  public void Awake() {
    if (projectionPlane == null) {
      // Identity rotation makes the default plane horizontal, with normal (0,1,0).
      projectionPlane = new ProjectionPlane();
      projectionPlane.target = this;
      projectionPlane.rotation = Quaternion.identity;
      projectionPlane.position = transform.position;
    }
    ApplyUniform();
  }
  #endregion

  #region Main methods


  /// <summary>
  /// Directions and the normal are normalized before upload. _Point is the plane position.
  /// </summary>
  public void ApplyUniform() {
    Shader.SetGlobalFloat("_CustomLightIntensity", lightIntensity);
    Shader.SetGlobalColor("_CustomLightColor", lightCol);
    Shader.SetGlobalVector("_CustomLightDir", lightDir.normalized);
    Shader.SetGlobalVector("_Point", projectionPlane.position);
    Shader.SetGlobalVector("_Normal", projectionPlane.normal.normalized);
    Shader.SetGlobalVector("_ProjDir", projDir.normalized);
    Shader.SetGlobalColor("_ProjColor", projCol);
    Shader.SetGlobalFloat("_SceneModelSaturation", sceneModelSaturation);
    Shader.SetGlobalFloat("_SceneModelContrast", sceneModelContrast);

  }
  #endregion

  public void Update()
  {
  }

  public void OnEnable()
  {
  }

  #region Renderer activity

  public void OnRenderObject()
  {
  }

  #endregion

  // ------ Sub-unit definitions below ------

  [System.Serializable][DoNotToLua]
  public class ProjectionPlane
  {
    public Vector3 position;
    public Quaternion rotation;
    public SceneModelLightT15 target;

    public Vector3 normal
    {
      get
      {
        return rotation * Vector3.up;
      }
    }
  }
}
