/*
 * Serializable per-vehicle record that groups scene references (containers, trailer, handler,
 * siren, rigidbody, camera and exit anchors), unlock requirements, camera tuning and water
 * capacity, editable in the Unity inspector.
 */
using UnityEngine;

[System.Serializable]
public class VehicleData
{
	public string BikeName;
	public GameObject Container;
	public GameObject TrailerContainer;
	public TrailerController TrailerControl;
	public VehicleHandler CarScript;
	public SirenHandler Siren;
	public Rigidbody SelfRigidbody;
	public Transform Camera3rdPersonTransform;
	public Transform Camera1stPersonTransform;
	public Transform HoseConnectionPoint;
	public bool unlockAt200Dollars;
	public float MilageNeededToUse;
	public int JobsNeededToUse = 0;
	public bool ProNeededToUse = false;
	public VehicleManager.SirenTypes ActiveSirenType;
	public Transform ExitTransform;
	public float defaultCameraDistance = 6.3f;
	public float defaultCameraHeight = 0.98f;
	public float heightForSpeedMultiplier = 0.01f;
	public float heightForSpeedMultiplierMax = 1f;
	public float defaultCameraLookheight = 1.8f;
	public float WaterCapacity = 1;

	/// <summary>
	/// Unity does not serialize auto-properties, so mileage and unlock state are set at runtime
	/// rather than in the inspector.
	/// </summary>
	public float Mileage { get; set; }
	public bool IsUnlocked { get; set; }
}
