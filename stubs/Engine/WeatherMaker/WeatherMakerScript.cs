// Stand-in for the weather effects package: the script that starts the weather.
namespace DigitalRuby.WeatherMaker
{
    public class WeatherMakerScript : UnityEngine.MonoBehaviour
    {
        public bool Started { get; private set; }

        public void InitStart()
        {
            Started = true;
            UnityEngine.Debug.Log("Weather started on " + name);
        }
    }
}
