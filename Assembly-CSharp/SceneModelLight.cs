/*
 * Publishes scene lighting as global shader values. Because of ExecuteInEditMode, Awake runs in
 * the editor too and calls Reset, which pushes values from the fields and the transform.
 * SetMainLight and SetBackLight push new values directly and write them back into the public
 * fields and last* caches. Colors are sent premultiplied by intensity.
 */
using UnityEngine;


[ExecuteInEditMode]
public class SceneModelLight : MonoBehaviour
{
    [SerializeField]
    public Color color = Color.white;
    [SerializeField]
    public float Intensity = 1;
    [SerializeField]
    public Vector3 shadowLightEulerAngles = new Vector3(30, 50, 0);
    [SerializeField]
    public Color shadowColor = new Color(0.1f, 0.1f, 0.1f, 0.5f);
    [SerializeField]
    public float shadowHeight = 0;
    [SerializeField]
    public float shadowFalloff = 0.12f;


    [SerializeField]
    public Vector3 backLightEulerAngles = new Vector3(30, 50, 0);
    [SerializeField]
    public Color backLightColor = Color.white;
    [SerializeField]
    public float backLightIntensity = 1.0f;
    Color lastBackLightColor = Color.white;

    private Vector3 lastEulerAngles;
    private float lastIntensity = 0;
    private float lastBackLightIntensity = 0;
    private Color lastColor;
    private Quaternion qBackLight = Quaternion.identity;
    private Quaternion qShadowLight = Quaternion.identity;
    private Vector3 lastBackLightEulerAngles;
    private Vector3 lastShadowLightEulerAngles;
    private Color lastShadowColor;
    private float lastShadowHeight = 0;
    private float lastShadowFalloff = 0;
     public Vector3 backLightOffsetByMainLight = new Vector3(0, 90, 0);

    void Awake()
    {
        Reset();
    }

    public void Reset()
    {
        // Negating the forward vector gives shaders a direction pointing toward the light rather
        // than along it.
        Shader.SetGlobalVector("_QSceneLightDir", (-transform.forward));
        Shader.SetGlobalColor("_QSceneLightColor", color * Intensity);
        qShadowLight = Quaternion.Euler(shadowLightEulerAngles);
        Shader.SetGlobalVector("_QSceneShadowLightDir", -(qShadowLight * Vector3.forward));
        Shader.SetGlobalFloat("_QShadowHeight", shadowHeight);
        Shader.SetGlobalColor("_QShadowColor", shadowColor);
        Shader.SetGlobalFloat("_QShadowFalloff", shadowFalloff);


        // Here the back light follows the transform plus backLightOffsetByMainLight, not
        // backLightEulerAngles. For example, rotation (30,50,0) with offset (0,90,0) gives
        // (30,140,0).
        qBackLight = Quaternion.Euler(transform.eulerAngles + backLightOffsetByMainLight);
        Shader.SetGlobalVector("_QSceneBackLightDir", -(qBackLight * Vector3.forward));
        Shader.SetGlobalColor("_QSceneBackLightColor", backLightColor * backLightIntensity);
    }

    public void SetMainLight(Vector3 eulerAngles, Color mainColor, float mainIntensity)
    {
        Quaternion bqShadowLight = Quaternion.Euler(eulerAngles);
        Shader.SetGlobalVector("_QSceneLightDir", (-(bqShadowLight * Vector3.forward)));
        Shader.SetGlobalColor("_QSceneLightColor", mainColor * mainIntensity);
        // The angles are read back from the transform, so lastEulerAngles holds Unity's stored
        // form of them.
        transform.eulerAngles = eulerAngles;
        lastEulerAngles = transform.eulerAngles;
        color = mainColor;
        Intensity = mainIntensity;
        lastColor = mainColor;
        lastIntensity = mainIntensity;
    }

    public void SetBackLight(Vector3 eulerAngles, Color bColor, float bIntensity)
    {
        Quaternion bqBackLight = Quaternion.Euler(eulerAngles);
        // Unlike Reset, this uses the given angles directly, with no main-light offset.
        Shader.SetGlobalVector("_QSceneBackLightDir", -(bqBackLight * Vector3.forward));
        Shader.SetGlobalColor("_QSceneBackLightColor", bColor * bIntensity);
        backLightEulerAngles = eulerAngles;
        backLightColor = bColor;
        backLightIntensity = bIntensity;
        lastBackLightEulerAngles = eulerAngles;
        lastBackLightColor = bColor;
        lastBackLightIntensity = bIntensity;
    }

    void Update()
    {
    }
}
