using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The game's button: a tap (NGUI sends OnClick) and a controller select run the same actions.
/// </summary>
public class ButtonHandler : MonoBehaviour
{
	public List<EventDelegate> OnClickActions = new List<EventDelegate>();

	void OnClick()
	{
		OnControllerSelect();
	}

	public void OnControllerSelect()
	{
		EventDelegate.Execute(OnClickActions);
	}
}
