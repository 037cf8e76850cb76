/*
 * Holds fixed bundle build settings, grouped by asset category. These are rebuild and cleanup
 * switches plus texture compression qualities for effects, models, scenes, UI layouts and skill
 * effects. Each category is a nested class of const fields: a common quality, an alpha quality,
 * and device-tier variants prefixed T10 or T6. Because they are const, the values are copied into
 * calling code when it compiles, so a change takes effect only once the callers are rebuilt.
 */
using UnityEngine;

/// <summary>
/// 打包资源类型分类型配置.
/// </summary>
public class BundleBuildConfig
{

    /// <summary>
    /// Decides whether partial builds also rebuild every resource, and whether old bundles are
    /// wiped by default; both start off.
    /// </summary>
    public class BaseConfig
    {
        // 当使用BuildOne和BuildSameAndDependBy时，是否强制更新所有资源,因为会互相依赖到
        public const bool IsRebuildWhenBuildOne = false;

        //默认是否强制清除所有旧的bundle
        public const bool DefaultForceClearOldBundle = false;
    }

    public class EffectConfig
    {
        //压缩质量
        public const int CommonQuality = 40;
        //带alpha的质量
        public const int CommonAlphaQuality = 80;
        //T10质量
        public const int T10Quality = 40;
        //T10 alpha的质量
        public const int T10AlphaQuality = 80;
    }

    /// <summary>
    /// Only models carry separate normal-map qualities and a T6 alpha value, and here the alpha
    /// quality is lower than the common quality.
    /// </summary>
    public class ModelConfig
    {
        // 创建PrefabToBundle的时候， 是否强制重建
        public const bool CreatePrefabBundleRebuild = true;

        //压缩质量
        public const int CommonQuality = 60;
        //带alpha的质量
        public const int CommonAlphaQuality = 45;

        //压缩质量
        public const int CommonNormalQuality = 80;

        //带alpha的质量
        public const int CommonNormalAlphaQuality = 45;

        //T10质量
        public const int T10ModelQuality = 60;

        //T10 alpha的质量
        public const int T10ModelAlphaQuality = 45;
        //T10质量
        public const int T10ModelNormalQuality = 80;

        //T10 alpha的质量
        public const int T10ModelNormalAlphaQuality = 45;

        //T6 alpha的质量
        public const int T6AlphaQuality = 45;
    }


    public class SceneConfig
    {
        public const string UploadProfilerUrl = "http://perf-server.example/upload/packageSize";

        // 场景中把TransformGroup 切分成几块
        public const int transformGroupCount = 4;

        //压缩质量
        public const int CommonQuality = 40;
        //带alpha的质量
        public const int CommonAlphaQuality = 75;

        //T10质量
        public const int T10Quality = 40;
        //T10 alpha的质量
        public const int T10AlphaQuality = 75;
    }


    /// <summary>
    /// All four layout qualities share the value 80.
    /// </summary>
    public class LayoutConfig
    {
        // 当使用BuildOne时，是否强制更新所有UI,因为会互相依赖到
        public const bool BuildIconRebuild = false;

        //压缩质量
        public const int CommonQuality = 80;
        //带alpha的质量
        public const int CommonAlphaQuality = 80;

        //T10质量
        public const int T10Quality = 80;
        //T10 alpha的质量
        public const int T10AlphaQuality = 80;
    }

    #region SkillEffect
    /// <summary>
    /// Unlike the other categories, T10Quality here is higher than the common quality: 90 against
    /// 40.
    /// </summary>
    public class SkillEffectConfig
    {
        //压缩质量
        public const int CommonQuality = 40;
        //带alpha的质量
        public const int CommonAlphaQuality = 80;
        //T10质量
        public const int T10Quality = 90;
        //T10 alpha的质量
        public const int T10AlphaQuality = 80;
    }
    #endregion


}
