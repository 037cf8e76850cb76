/*
 * Declares an empty component with no fields or methods.
 */
namespace WeatherSystem
{
	public class RainOccluder : UnityEngine.MonoBehaviour
	{
	}
}
