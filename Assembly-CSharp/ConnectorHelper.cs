/// <summary>
/// Holds shared, writable strings for the path separator and the folder prefix and suffix, so path
/// building can be changed in one place; the prefix and suffix start empty.
/// </summary>
public class ConnectorHelper
{
    //=========================================================
    //主要用于各种连接符统一，以达到批量控制的目的
    //=========================================================

    /// <summary>
    /// 默认资源目录分隔符
    /// </summary>
    public static string connector = "/";

    public static string folder_prefix = "";

    public static string folder_suffix = "";
}
