using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One container object per screen, listed in ScreenType order.
/// </summary>
public class ScreenManager : MonoBehaviour
{
	public enum ScreenType
	{
		Menu,
		ControlSelect,
		Pause,
		Loading,
		BikeSelect,
		Ingame,
		Backscreen
	}

	public static ScreenManager Instance;

	public List<GameObject> Screens = new List<GameObject>();

	void Awake()
	{
		Instance = Instance == null ? this : Instance;
	}

	/// <summary>
	/// HideOthers false lays the screen over the ones already shown (the back screen over the game).
	/// </summary>
	public void SetScreen(ScreenType Type, bool HideOthers)
	{
		if (HideOthers)
		{
			for (int i = 0; i < Screens.Count; i++)
			{
				if (i != (int)Type)
					Screens[i].SetActive(false);
			}
		}

		Screens[(int)Type].SetActive(true);
	}

	public void HideScreen(ScreenType Type)
	{
		Screens[(int)Type].SetActive(false);
	}

	public bool IsIngame()
	{
		return Screens[(int)ScreenType.Ingame].activeSelf;
	}
}
