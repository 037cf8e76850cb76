namespace SKYPARAMSCOLLECTION
{
    /// <summary>
    /// The time block of the sky parameters: the solar fraction the light-shaft gradients are
    /// evaluated at, kept by SkyMgr.
    /// </summary>
    [System.Serializable]
    public class TimeParam
    {
        public float solarTime = 0.5f;
    }
}
