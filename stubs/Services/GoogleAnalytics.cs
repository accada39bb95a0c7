// Stand-in for the Google Analytics plugin: each event is printed to the log.
using UnityEngine;

public class GoogleAnalytics : MonoBehaviour
{
	public static GoogleAnalytics Instance;

	void Awake ()
	{
		Instance = this;
	}

	public void LogEvent (string category, string action, string label, long value)
	{
		Debug.Log("Analytics: " + category + " / " + action + " / " + label + " / " + value);
	}
}
