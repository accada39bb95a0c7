/*
 * Loads the player's settings and analytics counters from PlayerPrefs in Awake and writes one
 * group back in SaveSingle. Each field has its own key, and the keys read in Awake must match
 * those written in SaveSingle, or a saved value is not found on the next load. Booleans are stored
 * as 1 or 0 and read back as true for any value above 0.
 */
using UnityEngine;

/// <summary>
/// The player's settings and analytics, loaded in Awake and kept in PlayerPrefs.
/// </summary>
public class SaveDataManager : MonoBehaviour
{
	public enum SaveDataTypes
	{
		SavedData_Settings,
		SavedData_Analytics
	}

	[System.Serializable]
	public class SettingsData
	{
		public GameManager.ControlMethods ControlMethod = GameManager.ControlMethods.Joystick;
		public bool IsRightHanded = true;
		public float RotationSensitivity = 17.0f;
	}

	[System.Serializable]
	public class AnalyticsData
	{
		public bool HasPurchasedAnything;
		public bool HasSelectedControls;
		public int TotalJobsCompleted;
		public int TotalJobsFailed;
	}

	public static SaveDataManager Instance;

	public SettingsData PlayerSettings = new SettingsData();
	public AnalyticsData PlayerAnalytics = new AnalyticsData();

	void Awake()
	{
		Instance = Instance == null ? this : Instance;

		// The field's current value is the fallback, so on a first run the inspector or
		// initializer value stays. The stored int is cast back to the enum.
		PlayerSettings.ControlMethod = (GameManager.ControlMethods)PlayerPrefs.GetInt("Settings_ControlMethod", (int)PlayerSettings.ControlMethod);
		PlayerSettings.IsRightHanded = PlayerPrefs.GetInt("Settings_IsRightHanded", PlayerSettings.IsRightHanded ? 1 : 0) > 0;
		PlayerSettings.RotationSensitivity = PlayerPrefs.GetFloat("Settings_RotationSensitivity", PlayerSettings.RotationSensitivity);

		// Analytics have no inspector fallback: a missing key gives false or 0.
		PlayerAnalytics.HasPurchasedAnything = PlayerPrefs.GetInt("Analytics_HasPurchasedAnything", 0) > 0;
		PlayerAnalytics.HasSelectedControls = PlayerPrefs.GetInt("Analytics_HasSelectedControls", 0) > 0;
		PlayerAnalytics.TotalJobsCompleted = PlayerPrefs.GetInt("Analytics_TotalJobsCompleted", 0);
		PlayerAnalytics.TotalJobsFailed = PlayerPrefs.GetInt("Analytics_TotalJobsFailed", 0);
	}

	public void SaveSingle(SaveDataTypes Type)
	{
		switch (Type)
		{
			case SaveDataTypes.SavedData_Settings:
				PlayerPrefs.SetInt("Settings_ControlMethod", (int)PlayerSettings.ControlMethod);
				PlayerPrefs.SetInt("Settings_IsRightHanded", PlayerSettings.IsRightHanded ? 1 : 0);
				PlayerPrefs.SetFloat("Settings_RotationSensitivity", PlayerSettings.RotationSensitivity);
				break;

			case SaveDataTypes.SavedData_Analytics:
				PlayerPrefs.SetInt("Analytics_HasPurchasedAnything", PlayerAnalytics.HasPurchasedAnything ? 1 : 0);
				PlayerPrefs.SetInt("Analytics_HasSelectedControls", PlayerAnalytics.HasSelectedControls ? 1 : 0);
				PlayerPrefs.SetInt("Analytics_TotalJobsCompleted", PlayerAnalytics.TotalJobsCompleted);
				PlayerPrefs.SetInt("Analytics_TotalJobsFailed", PlayerAnalytics.TotalJobsFailed);
				break;
		}
		// Writes PlayerPrefs to disk after either group is set.
		PlayerPrefs.Save();
	}
}
