/*
 * Starts an analytics session with the serialized iOS and Android keys, logs a launch event and
 * persists across scenes; LogEvent sends names straight to the Android logger rather than through
 * the session instance.
 */
using UnityEngine;

using Analytics;

public class FlurryController : SingletonBehaviour<FlurryController> {
	
    [Header("Flurry Settings")]
	[SerializeField] private string _iosApiKey = string.Empty;
	[SerializeField] private string _androidApiKey = string.Empty;

	private void Start() {
		IAnalytics flurry = Analytics.MonoSingleton<Flurry>.Instance;
		FlurryAndroid.SetLogEnabled(true);
		flurry.SetLogLevel(Analytics.LogLevel.All);
		flurry.StartSession(_iosApiKey, _androidApiKey);
		LogEvent("Game start");
		DontDestroyOnLoad(this.gameObject);
	}

	public void LogEvent(string eventID){
		FlurryAndroid.LogEvent(eventID);
	}
}
