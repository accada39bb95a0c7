using UnityEngine;
using System.Collections.Generic;

public enum PEDSTATE
{
	OFFLINE,
	IDLE,
	EMOTE,
	WALKING,
	DRIVEN,
	WALKINGAWAY,
	FINISHED
}

public enum SOUNDTYPE
{
	GREET,
	LETSGO,
	OUCH,
	THANKS,
	WOO,
	FAIL,
	POLICE
}

/// <summary>
/// One pickup/drop-off place of the ride job. The shared passenger waits at pedestrianTransporter,
/// the vehicle parks on pickupSpot (a marker shown while the place is a target). A fire group
/// would list its fires; the taxi places have none.
/// </summary>
public class FireGroupHandler : MonoBehaviour
{
	public string MissionPrompt;
	public PedestrianTransporter pedestrianTransporter;
	public GameObject pickupSpot;
	public List<GameObject> Fires = new List<GameObject>();

	// Where to park.
	public Vector3 MedianPosition
	{
		get { return pickupSpot.transform.position; }
	}

	/// <summary>
	/// The passenger appears idling at this place.
	/// </summary>
	public void Prompt()
	{
		pedestrianTransporter.prep();
	}

	public void Accept()
	{
		pickupSpot.SetActive(true);
	}

	public void Decline()
	{
		cleanup();
	}

	/// <summary>
	/// The passenger has boarded: it rides on the active vehicle's seat and the marker goes.
	/// </summary>
	public void Driven()
	{
		pickupSpot.SetActive(false);
		pedestrianTransporter.SetState(PEDSTATE.DRIVEN);
	}

	public void BecomeDropPoint()
	{
		pickupSpot.SetActive(true);
	}

	/// <summary>
	/// Hides the marker and, only if this place holds the shared passenger, puts it away. The
	/// transporter goes back to where it started.
	/// </summary>
	public void cleanup()
	{
		pickupSpot.SetActive(false);

		if (pedestrianTransporter.currentState != PEDSTATE.OFFLINE && pedestrianTransporter.sharedPedestrian != null)
			pedestrianTransporter.cleanup();

		pedestrianTransporter.currentState = PEDSTATE.OFFLINE;
		pedestrianTransporter.ReturnToStartPosition();
	}

	// A fire counts as out once its object is inactive.
	public bool IsAllFiresExtinguished()
	{
		return Fires.Count > 0 && Fires.TrueForAll(Fire => !Fire.activeSelf);
	}
}
