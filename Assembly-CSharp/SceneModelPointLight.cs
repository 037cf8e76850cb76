/*
 * Pushes a scene's main, shadow, back and point light settings into global shader values that any
 * shader can read. Awake and AllReset write all of them from the serialized fields. SetMainLight
 * and SetBackLight each overwrite one light and store their inputs back into the fields. Update,
 * which also runs in edit mode, refreshes only the point light position, its raised shadow
 * position and its curve-driven color. The main, shadow and back values stay as last written.
 */
using UnityEngine;


[ExecuteInEditMode]
public class SceneModelPointLight : MonoBehaviour
{

    private Vector3 lastLocalEulerAngles;

    /// <summary>
    /// 主光源颜色
    /// </summary>
    [SerializeField]
    public Color color = Color.white;

    /// <summary>
    /// 主光源强度
    /// </summary>
    [SerializeField]
    public float Intensity = 1;

    /// <summary>
    /// 点光源强度
    /// </summary>
    [SerializeField]
    public AnimationCurve pointLightIntensity;

    /// <summary>
    /// 点光源范围
    /// </summary>
    [SerializeField]
    public float pointLightRange = 5;

    /// <summary>
    /// 点光源颜色
    /// </summary>
    [SerializeField]
    public Color pointLightColor = Color.red;

    /// <summary>
    /// 阴影点光源高度偏移
    /// </summary>
    [SerializeField]
    public float pointShadowLightHeightOffset = 2.0f;

    /// <summary>
    /// 阴影方向光源方向
    /// </summary>
    [SerializeField]
    public Vector3 shadowLightEulerAngles = new Vector3(30.0f, 50.0f, 0.0f);

    /// <summary>
    /// 阴影方向光源颜色
    /// </summary>
    [SerializeField]
    public Color shadowColor = new Color(0.1f, 0.1f, 0.1f, 0.5f);

    /// <summary>
    /// 阴影高度
    /// </summary>
    [SerializeField]
    public float shadowHeight;

    /// <summary>
    /// 阴影方向光源衰减
    /// </summary>
    [SerializeField]
    public float shadowFalloff = 0.12f;

    /// <summary>
    /// 背后补光的欧拉角
    /// </summary>
    [SerializeField]
    public Vector3 backLightEulerAngles = new Vector3(30.0f, 50.0f, 0.0f);

    /// <summary>
    /// 背后补光颜色
    /// </summary>
    [SerializeField]
    public Color backLightColor = Color.white;

    /// <summary>
    /// 背后补光强度
    /// </summary>
    [SerializeField]
    public float backLightIntensity = 1.0f;

    private float lastIntensity;

    private float lastBackLightIntensity;
    private Color lastColor;

    private Color lastBackLightColor = Color.white;

    private Quaternion qBackLight = Quaternion.identity;
    private Quaternion qShadowLight = Quaternion.identity;

    private Vector3 lastBackLightEulerAngles;
    private Vector3 lastShadowLightEulerAngles;
    private Color lastShadowColor;
    private float lastShadowHeight;
    private float lastShadowFalloff;
    /// <summary>
    /// This is the zero point of the point light curve's time axis. It stays zero until AllReset,
    /// so until then the curve is sampled at seconds since startup.
    /// </summary>
    private float lastTime;

    void Awake()
    {

        // This is the negated forward axis of this object in world space, unlike SetMainLight,
        // which builds its direction from the angles it is given.
        Shader.SetGlobalVector("_QSceneLightDir", -transform.forward);
        // Color times float scales all four channels, alpha included: (1, 0.5, 0, 1) at intensity
        // 2 becomes (2, 1, 0, 2).
        Shader.SetGlobalColor("_QSceneLightColor", color * Intensity);

        qShadowLight = Quaternion.Euler(shadowLightEulerAngles);

        Shader.SetGlobalVector("_QSceneShadowLightDir", -(qShadowLight * Vector3.forward));
              
        Shader.SetGlobalFloat("_QShadowHeight", shadowHeight);
        Shader.SetGlobalColor("_QShadowColor", shadowColor);
        Shader.SetGlobalFloat("_QShadowFalloff", shadowFalloff);

        // test back light
        qBackLight = Quaternion.Euler(backLightEulerAngles);
        Shader.SetGlobalVector("_QSceneBackLightDir", -(qBackLight * Vector3.forward));
        Shader.SetGlobalColor("_QSceneBackLightColor", backLightColor * backLightIntensity);
               
        // The point light is packed as xyz = world position and w = range. An object at (0, 1, 3)
        // with range 5 gives (0, 1, 3, 5).
        Shader.SetGlobalVector("_QPointLightDir", new Vector4(transform.position.x, transform.position.y, transform.position.z, pointLightRange));
        Shader.SetGlobalColor("_QPointLightColor",pointLightColor* pointLightIntensity.Evaluate(Time.realtimeSinceStartup));

    }

    /// <summary>
    /// 设置主光源
    /// </summary>
    /// <param name="eulerAngles">欧拉角</param>
    /// <param name="mainColor">颜色</param>
    /// <param name="mainIntensity">强度</param>
    public void SetMainLight(Vector3 eulerAngles,Color mainColor,float mainIntensity)
    {
        Quaternion rotation = Quaternion.Euler(eulerAngles);
        // The direction is derived from the passed angles directly rather than from
        // transform.forward.
        Shader.SetGlobalVector("_QSceneLightDir", -(rotation * Vector3.forward));
        Shader.SetGlobalColor("_QSceneLightColor", mainColor * mainIntensity);

        // Storing the angles, color and intensity back into the transform and fields lets a later
        // AllReset rebuild this main light instead of the earlier values.
        this.transform.eulerAngles = eulerAngles;
        this.lastLocalEulerAngles = this.transform.localEulerAngles;

        this.color = mainColor;
        this.Intensity = mainIntensity;
        this.lastColor = mainColor;
        this.lastIntensity = Intensity;

    }

    /// <summary>
    /// 设置背后补光属性
    /// </summary>
    /// <param name="eulerAngles">欧拉角</param>
    /// <param name="bColor">颜色</param>
    /// <param name="bIntensity">强度</param>
    public void SetBackLight(Vector3 eulerAngles, Color bColor, float bIntensity)
    {
        Quaternion _qBackLight = Quaternion.Euler(eulerAngles);
        Shader.SetGlobalVector("_QSceneBackLightDir", -(_qBackLight * Vector3.forward));
        Shader.SetGlobalColor("_QSceneBackLightColor", bColor * bIntensity);

        // These are written back to the fields so a later AllReset keeps this back light rather
        // than the previous one.
        this.backLightEulerAngles = eulerAngles;
        this.backLightColor = bColor;
        this.backLightIntensity = bIntensity;

        this.lastBackLightEulerAngles = eulerAngles;
        this.lastBackLightColor = bColor;
        this.lastBackLightIntensity = bIntensity;
    }

    /// <summary>
    /// 运行时重置所有光照。面板只存储上次保存的值。运行环节会根据值不同而更新
    /// </summary>
    public void AllReset()
    {
        // This restarts the point light curve: Update then samples it at seconds elapsed since
        // this call. A reset at 10 s and a frame at 12.5 s evaluate the curve at 2.5.
        lastTime = Time.realtimeSinceStartup;
        Shader.SetGlobalVector("_QSceneLightDir", -transform.forward);
        Shader.SetGlobalColor("_QSceneLightColor", color * Intensity);

        qShadowLight = Quaternion.Euler(shadowLightEulerAngles);

        Shader.SetGlobalVector("_QSceneShadowLightDir", -(qShadowLight * Vector3.forward));

        Shader.SetGlobalFloat("_QShadowHeight", shadowHeight);
        Shader.SetGlobalColor("_QShadowColor", shadowColor);
        Shader.SetGlobalFloat("_QShadowFalloff", shadowFalloff);

        // test back light
        qBackLight = Quaternion.Euler(backLightEulerAngles);
        Shader.SetGlobalVector("_QSceneBackLightDir", -(qBackLight * Vector3.forward));
        Shader.SetGlobalColor("_QSceneBackLightColor", backLightColor * backLightIntensity);

        Shader.SetGlobalVector("_QPointLightDir", new Vector4(transform.position.x, transform.position.y, transform.position.z, pointLightRange));
        // Because lastTime was just set, this evaluates the curve at about zero, its start.
        Shader.SetGlobalColor("_QPointLightColor", pointLightColor * pointLightIntensity.Evaluate(Time.realtimeSinceStartup- lastTime));
    }

    /// <summary>
    /// Only the point light values change per frame. Moving the object moves the point light, but
    /// rotating it does not refresh the main light direction.
    /// </summary>
    void Update()
    {
        Shader.SetGlobalVector("_QPointLightDir", new Vector4(transform.position.x, transform.position.y, transform.position.z, pointLightRange));
        // This is the same point raised by pointShadowLightHeightOffset: position (0, 1, 3) with
        // the default offset 2 gives (0, 3, 3, range). It is set only here, not in Awake or
        // AllReset.
        Shader.SetGlobalVector("_QPointShadowLightDir", new Vector4(transform.position.x, transform.position.y + pointShadowLightHeightOffset, transform.position.z, pointLightRange));
        Shader.SetGlobalColor("_QPointLightColor", pointLightColor * pointLightIntensity.Evaluate(Time.realtimeSinceStartup - lastTime));


    }


}
