/// <summary>
/// Lists project-relative resource folders and log file paths for the editor tools. The fields are
/// static strings rather than consts. Derived fields are built from earlier ones during type
/// initialization, in declaration order. Reassigning a base folder such as ModelResDir at runtime
/// therefore leaves values like ModelResDirWithAssets unchanged.
/// </summary>
public class CommonConfig
{
    /// <summary>
    /// 项目模型资源根目录
    /// </summary>
    public static string ModelResDir = "_Resource/model/";
    /// <summary>
    /// Resolves to "_Resource/model/auxTexture/commonTexture", which has no trailing slash, unlike
    /// the base folders.
    /// </summary>
    public static string ModelCommonTextureDir = ModelResDir + "auxTexture/commonTexture";

    /// <summary>
    /// Adds the "Assets/" prefix that Unity asset paths start with; the plain variants leave it
    /// out.
    /// </summary>
    public static string ModelResDirWithAssets = "Assets/" + ModelResDir;
    /// <summary>
    /// 项目特效资源根目录
    /// </summary>
    public static string EffectResDir = "_Resource/Effect/";
    public static string EffectResDirWithAssets = "Assets/" + EffectResDir;

    /// <summary>
    /// 项目场景资源根目录
    /// </summary>
    public static string SceneResDir = "_Resource/map/";
    public static string SceneTestTool = "_Resource/map/TestTool";
    public static string SceneResDirWithAssets = "Assets/" + SceneResDir;

    public static string UnitySceneResDirWithAssets = "Assets/" + SceneResDir + "Scene/";
    public static string UnityScene2ResDirWithAssets = "Assets/" + SceneResDir + "Scene2/";
    
    /// <summary>
    /// 项目shader资源目录
    /// </summary>
    public static string ShaderResDir = "_Resource/Shader/";

    public static string ShaderNotPackageResDir = "_Resource/ShaderNotPackage/";

    /// <summary>
    /// 项目检查资源目录
    /// </summary>
    public static string WepReportDir = "Assets/_Resource/WebReport/";

    /// <summary>
    /// Has no "Assets/" prefix; the two log paths below are built on top of it.
    /// </summary>
    public static string CheckFileResultDir = "CheckFileResult/";

    //规范检查保存的记录文件
    public static string ModelWrongFileNameResultPath = CheckFileResultDir + @"ModelWrongFileName.log";
    public static string EffectWrongFileNameResultPath = CheckFileResultDir + @"EffectWroldFileName.log";

    //特性资源导出的Log包
    public static string EffectErrorLog = "EffectErrorLog.log";

    public static string CheckModelErrorDir = "model_check_file";

    public static string ModelErrorLog = CheckModelErrorDir + "/" + "wrong_models.log";

    public static string  EffectWhiteListFile = @"Assets/_Resource/Config/EffectWhiteNameList.txt";

    public static string TextureImportSettingJsonFile = @"_Resource/Config/贴图规则匹配.json";

}
