namespace SKYPARAMSCOLLECTION
{
    /// <summary>
    /// The sky block of the sky parameters; nothing reads its values.
    /// </summary>
    [System.Serializable]
    public class SkyParam
    {
    }
}
