/*
 * Keeps a scroll bar and the game's rotation sensitivity in step, using a two-part mapping in
 * which sensitivities 10 to 17 fill the lower half of the bar and 17 to 30 fill the upper half.
 * Enabling the object or calling ForceChangeProgressBar pushes the current sensitivity, plus an
 * optional step, onto the bar. Bar changes write the mapped value back to GameManager, and
 * finishing a drag saves it to the settings data.
 */
using UnityEngine;

public class SensitivityBarHandler : MonoBehaviour
{

	public static SensitivityBarHandler Instance;
	//ref
	private UIScrollBar SelfProgressBar;

	private void Awake ()
	{
		// Keeps the first registered instance; later copies leave Instance unchanged.
		Instance = Instance == null ? this : Instance;

		SelfProgressBar = GetComponent<UIScrollBar>();
		EventDelegate.Add(SelfProgressBar.onChange, OnProgressBarChange);

		SelfProgressBar.onDragFinished += OnProgressBarFinished;
	}

	private void OnEnable ()
	{
		UpdateProgressBar();
	}

	private float UpdateProgressBar (float Delta = 0)
	{
		// Each unit of Delta moves sensitivity by 0.25 before it is clamped to 10–30; e.g. 16 with
		// Delta 4 gives 17, which maps to exactly 0.5 on the bar.
		float FinalSensitivity = Mathf.Clamp((GameManager.Instance.RotationSensitivity + (Delta * 0.25f)), 10, 30);
		float ScaledSens = 0;
		if(FinalSensitivity <= 17)
		{
			ScaledSens = Mathf.InverseLerp(10,17,FinalSensitivity) /2;
		}
		else
		{
			ScaledSens = 0.5f + (Mathf.InverseLerp(17,30,FinalSensitivity) /2);
		}

		SelfProgressBar.Set(ScaledSens,true);
		SelfProgressBar.ForceUpdate();
		return ScaledSens;
	}

	private void OnProgressBarChange ()
	{
		float ProgressValue 	= UIProgressBar.current.value;
		float FinalSensitivity 	= 0;
		if(ProgressValue <= 0.5f)
		{
			// This is the inverse of UpdateProgressBar's mapping: e.g. 0.25 gives Lerp(10,17,0.5)
			// = 13.5, and 0.75 gives Lerp(17,30,0.5) = 23.5.
			FinalSensitivity 	= Mathf.Lerp(10,17, ProgressValue * 2);
		}
		else
		{
			FinalSensitivity 	= Mathf.Lerp(17,30, (ProgressValue - 0.5f)*2);
		}
		GameManager.Instance.RotationSensitivity = FinalSensitivity;
	}

	public void ForceChangeProgressBar (float Delta)
	{
		UpdateProgressBar(Delta);
	}

	/// <summary>
	/// Saving happens only here, when a drag ends, not on every bar change.
	/// </summary>
	public void OnProgressBarFinished ()
	{
		SaveDataManager.Instance.PlayerSettings.RotationSensitivity = GameManager.Instance.RotationSensitivity;
		SaveDataManager.Instance.SaveSingle(SaveDataManager.SaveDataTypes.SavedData_Settings);
	}
}
