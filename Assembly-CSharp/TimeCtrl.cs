using UnityEngine;

/// <summary>
/// The game clock. Timeline is the hour (0-24); UpdateTime advances it by the configured day
/// length, turns the sun 15 degrees an hour (rising at sunriseHour, highest six hours later)
/// and the moon opposite it, and works out the solar and lunar fractions the sky gradients are
/// evaluated at: the height of the sun or moon mapped to 0 (lowest) .. 0.5 (horizon) .. 1
/// (highest). It is night while the sun is below the horizon. The sun and the moon stand far out
/// from the main camera, against the direction they shine in, where the light shafts read them.
/// </summary>
public class TimeCtrl : MonoBehaviour
{
    [Range(0f, 24f)]
    public float Timeline = 10f;
    public float sunriseHour = 6f;
    /// <summary>Real minutes a game day lasts; 0 or less stops the clock.</summary>
    public float dayLengthInMinutes = 24f;
    public float sunAzimuth = 0f;

    public Transform DirectLight;
    public Light MainLight;
    public GameObject Sun;
    public GameObject Moon;

    public MyTime GameTime = new MyTime();
    public bool isNight;
    public float celestialDistance = 10000f;

    public void UpdateTime()
    {
        if (dayLengthInMinutes > 0f)
        {
            Timeline += Time.deltaTime * 24f / (dayLengthInMinutes * 60f);
        }
        Timeline = Mathf.Repeat(Timeline, 24f);

        float sunAngle = (Timeline - sunriseHour) * 15f;
        float sunHeight = Mathf.Sin(sunAngle * Mathf.Deg2Rad);
        GameTime.solarTime = 0.5f + 0.5f * sunHeight;
        GameTime.lunarTime = 0.5f - 0.5f * sunHeight;
        isNight = sunHeight < 0f;

        Vector3 centre = Camera.main != null ? Camera.main.transform.position : transform.position;
        if (Sun != null)
        {
            Sun.transform.rotation = Quaternion.Euler(sunAngle, sunAzimuth, 0f);
            Sun.transform.position = centre - Sun.transform.forward * celestialDistance;
        }
        if (Moon != null)
        {
            Moon.transform.rotation = Quaternion.Euler(sunAngle + 180f, sunAzimuth, 0f);
            Moon.transform.position = centre - Moon.transform.forward * celestialDistance;
        }
    }
}
