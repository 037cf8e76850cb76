/// <summary>
/// Three ordered quality levels, Low, Middle and High, whose values are 0 to 2.
/// </summary>
public enum DyBoneQuality
{
    Low,
    /// <summary>
    /// 中等质量骨骼计算逻辑
    /// </summary>
    Middle,
    /// <summary>
    /// 高质量骨骼计算逻辑
    /// </summary>
    High
}
