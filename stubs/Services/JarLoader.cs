// Stand-in for the game's Android phone plugin: toasts are printed, haptic feedback has nothing to drive here.
using UnityEngine;

public static class JarLoader
{
	public static void DisplayToastMessage (string message)
	{
		Debug.Log("Toast: " + message);
	}

	public static void DoHapticFeedback (int type)
	{
	}
}
