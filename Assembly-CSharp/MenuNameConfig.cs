/*
 * Holds menu paths for the project's editor commands as string constants. Being const, they can be
 * passed directly as attribute arguments such as MenuItem, which accept only compile-time
 * constants. Paths starting with "GameEditor/" form a custom top-level menu. "Assets/" entries
 * appear in the Assets menu and the Project window context menu, and "Window/" entries join
 * Unity's Window menu. A trailing token after a space sets a shortcut: % is Ctrl (Cmd on macOS), #
 * is Shift and & is Alt, followed by the key.
 */
using System.Collections.Generic;


/// <summary>
/// 菜单栏配置
/// </summary>
public class MenuNameConfig
{

    ///跟模型资源相关
    public const string AddTangentSpaceTest = "GameEditor/模型/查看选中模型切线空间";
    public const string ShowUVWindow = "GameEditor/模型/模型UV工具";
    public const string CreateWindow = "GameEditor/模型/模型顶点刷";
    /// <summary>
    /// Ctrl+H hides and Ctrl+S shows the wireframe of the selected model.
    /// </summary>
    public const string HideWireFrame = "GameEditor/模型/隐藏选中模型网络 %h";
    public const string ShowWireFrame = "GameEditor/模型/显示选中模型网络 %s";
    public const string UVViewer = "GameEditor/模型/UV 查看器";

    //跟特效相关
    public const string ChangeAnimator2Animation = "GameEditor/特效/所有特效Animator转Animation";
    public const string effectCheck = "GameEditor/特效/检测所有不合理特效";

    //跟场景相关
    public const string CreateWeatherController = "GameEditor/场景/天气/创建WeatherController";
    public const string CreateRainOccluder = "GameEditor/场景/天气/标记模型为雨水遮挡层";
    public const string Lightprobe = "GameEditor/场景/自动摆放灯光探针窗口";
    //快捷键
    public const string ShowMeshInfo = "GameEditor/场景/ShowMeshInfo &m";
    public const string SplitAlphaToSpecTex = "GameEditor/场景/SplitAlphaToSpecTex";
    public const string PostSceneReport = "GameEditor/场景/上传场景性能报告";

    public const string NavMeshPainter = "GameEditor/场景/寻路绘制器";
    public const string TerrainPainter = "GameEditor/场景/地皮绘制器";

    public const string QuicklyChangeShader = "GameEditor/场景/QuicklyChangeShader &q";
    public const string QuicklyAddPointLight = "GameEditor/场景/QuicklyAddPointLight &g";

    public const string QuickSelectGlobalShaderGUI = "GameEditor/场景/快速选中ShaderGlobalControl &r";
    public const string Rotation90 = "GameEditor/场景/快速旋转90度 &e";

    public const string ViewLightMapInformation = "GameEditor/场景/查看灯光图信息";
    public const string RenderIntoCubemap = "GameEditor/场景/渲染到Cubemap";
    public const string ShowSkillDebugWindow = "GameEditor/场景/NavMesh寻路数据导出";
    public const string StartRunProfilerWindow = "GameEditor/场景/场景性能测试窗口";
    public const string WaterTool = "GameEditor/场景/水制作工具面板";

    //跟性能检测
    public const string CheckStaticInfo = "GameEditor/性能检测/特效/检测所有特效不达标信息";
    public const string GetModelInfo = "GameEditor/性能检测/模型/模型信息";
    //快捷键
    public const string profiler = "GameEditor/性能检测/代码性能检测窗口 &v";
    public const string UIProfiler = "GameEditor/性能检测/UIProfiler窗口 %&b";



    //跟打包相关
    public const string BuildSVC = "GameEditor/打包/打包shader variants";
    public const string BuildUpdateResBundle = "GameEditor/打包/打包当前平台更新资源";

    public const string BuildSpine = "GameEditor/打包/打包Spine";

    /// <summary>
    /// The Lua and Shader entries get their own submenus directly under GameEditor rather than
    /// under the packaging submenu.
    /// </summary>
    public const string GenerateClassWraps = "GameEditor/Lua/Gen Lua Wrap Files";
    public const string ClearLuaWraps = "GameEditor/Lua/Clear wrap files";

    public const string ECGINC = "GameEditor/Shader/编码include文件";
    public const string DCGINC = "GameEditor/Shader/解码include文件";

    //跟其他工具有关
    public const string Editcurve = "GameEditor/其他工具/编辑animationCuvre曲线";
    public const string ClearPersistData = "GameEditor/其他工具/清理本地下载资源";
    /// <summary>
    /// Ctrl+Shift+L. OpenTool, ResPackagAndDetection and OpenLogInEditor use Alt+T, Ctrl+Shift+Z
    /// and Ctrl+T.
    /// </summary>
    public const string OpenLogFilter = "GameEditor/其他工具/打开日志过滤窗口 %#l";
    public const string ResourceChecker = "GameEditor/其他工具/资源检查面板";
    public const string ImageExporter = "GameEditor/其他工具/序列图导出工具 %M";
    public const string ClearPlayerPref = "GameEditor/其他工具/清理本地PlayerPref数据";
    public const string WriteOutLineTangent = "GameEditor/其他工具/平滑当前场景描边法线";
    public const string OpenApiDocument = "GameEditor/文档/c#代码接口文档";
    /// <summary>
    /// Sits directly under GameEditor without a submenu, as do the two items after it.
    /// </summary>
    public const string OpenTool = "GameEditor/场景工具总面板 &t";
    public const string ResPackagAndDetection = "GameEditor/资源打包与检测总面板 %#z";
    public const string OpenLogInEditor = "GameEditor/打开x3dgame.log %t";

    //Cinemachine相关
    public const string About = "GameEditor/Cinemachine/About";
    public const string CreateVirtualCamera = "GameEditor/Cinemachine/Create Virtual Camera";
    public const string CreateFreeLookCamera = "GameEditor/Cinemachine/Create FreeLook Camera";
    public const string CreateBlendListCamera = "GameEditor/Cinemachine/Create Blend List Camera";
    public const string CreateStateDivenCamera = "GameEditor/Cinemachine/Create State-Driven Camera";
    public const string CreateClearShotVirtualCamera = "GameEditor/Cinemachine/Create ClearShot Camera";
    public const string CreateDollyCameraWithPath = "GameEditor/Cinemachine/Create Dolly Camera with Track";
    public const string CreateTargetGroupCamera = "GameEditor/Cinemachine/Create Target Group Camera";
    public const string CreateMixingCamera = "GameEditor/Cinemachine/Create Mixing Camera";
    public const string Create2DCamera = "GameEditor/Cinemachine/Create 2D Camera";
    public const string CreateDollyTrackWithCart = "GameEditor/Cinemachine/Create Dolly Track with Cart";
    public const string ImportExamplePackage = "GameEditor/Cinemachine/Import Example Asset Package";



    /// <summary>
    /// The only integer here: a priority number kept beside the Assets menu labels. Nothing in this
    /// class reads it.
    /// </summary>
    public const int QAssetMenuPriority = 3000;
    public const string CommitDepRes = "Assets/提交依赖资源";
    public const string CommitStoryRes = "Assets/提交剧情资源";

    public const string DependenciesHelper = "Assets/获取Object依赖";
    public const string ReImportEncrpyShader = "Assets/reimport选中的shader";
    #region Find
    /// <summary>
    /// Shares the find submenu with FindRefScene and FindRefModel; separate #region blocks do not
    /// affect where items appear in the menu.
    /// </summary>
    public const string CheckDepEffect = "Assets/查找/检查依赖了此资源的特效";
    #endregion

    #region Particle
    //特效检查专用
    public const string EffectPerformanceStandardInfo = "Assets/特效/显示本项目特效性能标准";
    public const string ChangeSelectAnimator2Animation = "Assets/特效/选中特效Animator转Animation";
    #endregion

    #region Model
    public const string ExportModelNode = "Assets/模型/导出模型节点";
    public const string ExportFbxMenu = "Assets/模型/导出模型FBX";
    public const string WirteAverageNormalToTangentToos = "Assets/模型/模型平均法线写入切线(平滑描边)";
    public const string BatchExportOperation = "Assets/模型/批量导出选中模型动作";

    #endregion

    #region Find
    public const string FindRefScene = "Assets/查找/查找引用了选中资源的场景";
    public const string FindRefModel = "Assets/查找/查找引用了选中资源的模型";
    #endregion

    #region Build
    /// <summary>
    /// Build commands for the current selection, the open scene, one icon or one dynamic atlas.
    /// </summary>
    public const string BuildSelectPanel = "Assets/打包/打包选中Panels";
    public const string BuildSelectRes = "Assets/打包/打包选中的资源";
    public const string BuildOneIcon = "Assets/打包/打包一个ICON";
    public const string BuildOneDynamic = "Assets/打包/打包一个动态图集";
    public const string SingleModelPackage = "Assets/打包/打包选中模型";
    public const string PackCurrenScene = "Assets/打包/打包当前打开的场景";
    public const string PackSelectedFx = "Assets/打包/打包选中特效";
    #endregion

    #region Cinemachine   
    /// <summary>
    /// Paths under "Assets/Create/" appear in the Create submenu of both the Assets menu and the
    /// Project window context menu.
    /// </summary>
    public const string CreateBlenderSettingAsset = "Assets/Create/Cinemachine/Blender/Settings";
    public const string CreateNoiseSettingAsset = "Assets/Create/Cinemachine/Noise/Settings";

    /// <summary>
    /// Material presets are split into model, scene and particle submenus under one shared creation
    /// menu; scene materials add a FourTextures variant.
    /// </summary>
    public const string CreateModelMaterialTexture = "Assets/创建材质/模型材质/Texture";
    public const string CreateModelMaterialTransparent = "Assets/创建材质/模型材质/Transparent";
    public const string CreateModelMaterialTransparentCutout = "Assets/创建材质/模型材质/Transparent Cutout";

    public const string CreateSceneMaterialTexture = "Assets/创建材质/场景材质/Texture";
    public const string CreateSceneMaterialTransparent = "Assets/创建材质/场景材质/Transparent";
    public const string CreateSceneMaterialTransparentCutout = "Assets/创建材质/场景材质/Transparent Cutout";
    public const string CreateSceneMaterialFourTextures = "Assets/创建材质/场景材质/FourTextures";

    public const string CreateParticleMaterialAdditive= "Assets/创建材质/特效材质/Additive";
    public const string CreateParticleMaterialAdditiveMask = "Assets/创建材质/特效材质/AdditiveMask";
    public const string CreateParticleMaterialAlphaBlended = "Assets/创建材质/特效材质/AlphaBlended";
    public const string CreateParticleMaterialAlphaBlendedMask = "Assets/创建材质/特效材质/AlphaBlendedMask";
    public const string CreateParticleMaterialTransparentRim = "Assets/创建材质/特效材质/TransparentRim";
    public const string CreateParticleMaterialVertexLitBlended = "Assets/创建材质/特效材质/VertexLitBlended";

    #endregion

    #region Public Tools

    public const string ChangeTgaToPng = "Assets/贴图/TGA转PNG";
    public const string SelectToTGA = "Assets/贴图/PNG转成TGA";
    public const string RemoveWhiteEdge = "Assets/贴图/删掉完全透明的RGB信息(贴图去白边)";
    public const string ShowMeshConbinWindow = "Assets/贴图/模型贴图合并";

    /// <summary>
    /// Belongs to a localisation submenu of the Assets menu, even though it is listed among the
    /// texture tools.
    /// </summary>
    public const string GenerateAtlasTool = "Assets/多语言/根据图片文件夹生成Atlas";
    #endregion

    #region Window 工具

    /// <summary>
    /// Adds the item to Unity's own Window menu instead of the GameEditor or Assets menus.
    /// </summary>
    public const string CreateCutscene = "Window/Cinema Suite/Cinema Director/Create Cutscene";

    #endregion

}
