/*
 * Manages a towed trailer: its wheel data, a hydraulic part that raises and lowers, cargo spawned
 * from groups of item spawners, and a break and repair cycle that also weakens and restores the
 * towing vehicle. ToggleSpecialAction flips the target pose. Update then moves SpecialProgress
 * toward 0 or 1 at a speed chosen by the active vehicle id, posing the parts and driving the
 * hydraulic sound. OnTrailerBreak changes the layer, weighs down the body and cuts the connected
 * vehicle's force and top speed; ResetTrailer puts back the values captured in Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using EVP;

[System.Serializable]
public class ItemSpawnerGroups
{
	/// <summary>
	/// The spawners in a group are used together when SpawnTrailerItems picks that group.
	/// </summary>
	public List<RandomItemSpawner> ItemSpawners = new List<RandomItemSpawner>();
}

public class TrailerController : MonoBehaviour
{
	public EVP.Wheel[] wheels = new EVP.Wheel[0];
	private EVP.WheelData[] wheelData = new EVP.WheelData[0];

	public List<Transform> SpecialParts = new List<Transform>();
	public List<ItemSpawnerGroups> ItemSpawnerGroups = new List<ItemSpawnerGroups>();

	bool WantSpecialOpen = false;
	/// <summary>
	/// 0 is fully lowered and 1 fully raised; only Update changes it.
	/// </summary>
	float SpecialProgress = 0;

	/// <summary>
	/// Captured in Awake so that ResetTrailer can undo the values OnTrailerBreak sets.
	/// </summary>
	private float OriginalMass;
	private float OriginalDrag;
	private float OriginalAngularDrag;

	bool IsHydraulicPlaying=false;

	public Rigidbody SelfRigidbody{ get; set; }

	public AudioSource HydraulicSound;
	public AudioSource TrailerSnapSound;
	public AudioSource TrailerRepairSound;

	public Transform CustomCenterOfMass;

	//Vehicle
	public EVP.VehicleController ConnectedVehicleController;
	/// <summary>
	/// Baselines for the connected vehicle read in Awake, so ConnectedVehicleController must be
	/// assigned before Awake runs.
	/// </summary>
	float InitialVehicleForce;
	float InitialVehicleMaxSpeed;

	//Helper Variables
	bool HasJustSpawned = false;
	Vector3 LastVelocity;
	Vector3 LastAngularVelocity;

	/// <summary>
	/// Editor menu action: for each group, replaces its list with every RandomItemSpawner among the
	/// children of its first entry's parent, in child order. A group with no entries is skipped
	/// with an error.
	/// </summary>
	[ContextMenu("Auto Complete Item Spawners")]
	public void AutoCompleteItemSpawners ()
	{
		for(int i=0 ; i < ItemSpawnerGroups.Count ; ++i)
		{
			List<RandomItemSpawner> SpawnerList = new List<RandomItemSpawner>();
			if(ItemSpawnerGroups[i].ItemSpawners.Count > 0)
			{
				Transform Parent = ItemSpawnerGroups[i].ItemSpawners[0].transform.parent;
				int childCount = Parent.childCount;
				for(int j=0 ; j<childCount; ++j)
				{
					RandomItemSpawner currSpawner = Parent.GetChild(j).GetComponent<RandomItemSpawner>();
					if(currSpawner != null)
					{
						SpawnerList.Add(currSpawner);
					}
				}
				ItemSpawnerGroups[i].ItemSpawners = SpawnerList;

			}
			else
			{
				Debug.LogError("Group " + i + " must have atleast 1 item spawner for auto completion to work!");
			}
		}
	}

	void Awake ()
	{
		SelfRigidbody 		= GetComponent<Rigidbody>() ;
		OriginalMass 		= SelfRigidbody.mass;
		OriginalDrag		= SelfRigidbody.drag;
		OriginalAngularDrag = SelfRigidbody.angularDrag;
		InitialVehicleForce = ConnectedVehicleController.maxDriveForce;
		InitialVehicleMaxSpeed = ConnectedVehicleController.maxSpeedForward;
	}

	void OnEnable ()
	{
		// Disabling here stops Update and FixedUpdate from running on a trailer without wheels.
		if (wheels.Length == 0) {
			Debug.LogWarning ("No trailer wheels have been defined!");
			enabled = false;
			return;
		}
		
		// Rebuilt on every enable. A wheel without a collider aborts the loop and disables the
		// component, leaving the array only partly filled.
		wheelData = new EVP.WheelData[wheels.Length];
		for (int i = 0; i < wheelData.Length; i++) {
			EVP.Wheel myWheel = wheels [i];
			EVP.WheelData currData = new EVP.WheelData ();
			
			if (myWheel.wheelCollider == null) {
				Debug.LogError ("A WheelCollider is missing in the list of wheels for this trailer: " + gameObject.name);
				enabled = false;
				return;
			}
			
			if (myWheel.caliperTransform != null && myWheel.wheelTransform != null) {
				if (myWheel.caliperTransform.IsChildOf (myWheel.wheelTransform)) {
					Debug.LogWarning (ToString () + ": caliper (" + myWheel.caliperTransform.name + ") should not be a child of the wheel");
				}
			}
			
			// Records the reverse nesting, wheel under caliper, which draws no warning.
			currData.isWheelChildOfCaliper = myWheel.caliperTransform != null && myWheel.wheelTransform != null && myWheel.wheelTransform.IsChildOf (myWheel.caliperTransform);
			currData.collider = myWheel.wheelCollider;
			currData.transform = myWheel.wheelCollider.transform;
			currData.wheel = myWheel;
			wheelData [i] = currData;
		}
		if (CustomCenterOfMass != null) {
			SelfRigidbody.centerOfMass = CustomCenterOfMass.localPosition;
		}

		HasJustSpawned = true;
	}

	void OnDisable ()
	{
		// Removes spawned cargo whenever the trailer is disabled.
		CleanupTrailerItems ();
	}
	
	// Update is called once per frame
	void Update ()
	{
		float liftSpeed = 1;

		// Ids outside 0–3 keep the default of 1; progress moves liftSpeed per second, so id 0 at
		// 0.25 takes 4 s for a full travel.
		switch (VehicleManager.Instance.ActiveVehicleId) {
			case 0:
				liftSpeed = 0.25f;
				break;
			case 1:
				liftSpeed = 0.75f;
				break;
			case 2:
				liftSpeed = 0.5f;
				break;
			case 3:
				liftSpeed = 0.75f;
				break;
		}
		
		if (WantSpecialOpen && SpecialProgress < 1.0f) {
			// Snapping to exactly 1 on overshoot ends this branch on the next frame, which lets
			// the sound stop.
			SpecialProgress = (SpecialProgress + (Time.deltaTime * liftSpeed) >= 1) ? 1.0f : SpecialProgress + (Time.deltaTime * liftSpeed);
			if (!IsHydraulicPlaying) {
				IsHydraulicPlaying = true;
				HydraulicSound.Play ();
			}
			HydraulicSound.pitch = 1.1f;
			UpdateSpecialTransform ();
		} else if (!WantSpecialOpen && SpecialProgress > 0.0f) {
			SpecialProgress = (SpecialProgress - (Time.deltaTime * liftSpeed) <= 0) ? 0.0f : SpecialProgress - (Time.deltaTime * liftSpeed);
			if (!IsHydraulicPlaying) {
				IsHydraulicPlaying = true;
				HydraulicSound.Play ();
			}
			HydraulicSound.pitch = 0.9f;
			UpdateSpecialTransform ();
		}else if(IsHydraulicPlaying){
			IsHydraulicPlaying = false;
			HydraulicSound.Stop ();
		}
	}

	public void ToggleSpecialAction ()
	{
		WantSpecialOpen = !WantSpecialOpen;
		VehicleManager.Instance.SetSpecialActionButtonSprite (WantSpecialOpen ? "RaiseLoader" : "LowerLoader");
	}

	public bool IsTrailerBroken{ get; set; }

	void FixedUpdate ()
	{
		if (SelfRigidbody != null) {
			if (HasJustSpawned) {
				HasJustSpawned = false;
			}

			// Velocities are not recorded while the trailer is broken, so RestoreLastVelocities
			// reapplies the last values from before the break.
			if (!IsTrailerBroken) {
				//Store Last Velocities
				LastVelocity = SelfRigidbody.velocity;
				LastAngularVelocity = SelfRigidbody.angularVelocity;
			}
		}
	}

	//Need for glitchy collisions
	public void RestoreLastVelocities ()
	{
		if (SelfRigidbody != null) {
			SelfRigidbody.velocity = LastVelocity;
			SelfRigidbody.angularVelocity = LastAngularVelocity;
		}
	}

	/// <summary>
	/// Undoes OnTrailerBreak by restoring the layer, the body values and the vehicle limits
	/// captured in Awake; PlayerCalled only adds the repair sound.
	/// </summary>
	public void ResetTrailer (bool PlayerCalled = false)
	{
		SetLayerRecursively(gameObject,LayerMask.NameToLayer("Bike"));
		SelfRigidbody.mass = OriginalMass;
		SelfRigidbody.drag = OriginalDrag;
		SelfRigidbody.angularDrag = OriginalAngularDrag;
		ConnectedVehicleController.maxDriveForce = InitialVehicleForce;
		ConnectedVehicleController.maxSpeedForward = InitialVehicleMaxSpeed;
		IsTrailerBroken = false;
		if (PlayerCalled) {
			TrailerRepairSound.Play ();
		}
	}

	public void CleanupTrailerItems ()
	{

		for(int i = 0; i < ItemSpawnerGroups.Count ; ++i)
		{
			for(int j = 0; j < ItemSpawnerGroups[i].ItemSpawners.Count; ++j)
			{
				ItemSpawnerGroups[i].ItemSpawners[j].CleanupItems ();
			}
		}
	}

	public void SpawnTrailerItems ()
	{
		//First Cleanup
		CleanupTrailerItems ();
		// The velocities are captured before spawning and handed to every spawner in one group.
		// The group is picked by Random.Range, whose integer form excludes its maximum, so the
		// index runs from 0 to Count-1 and at least one group must exist.
		Vector3 LastTrailerVelocity 		= SelfRigidbody.velocity;
		Vector3 LastTrailerAngularVelocity 	= SelfRigidbody.angularVelocity;
		//Pick Which Group To Select
		int SpawnGroupIndex = UnityEngine.Random.Range (0, ItemSpawnerGroups.Count);

		//Send Message To Chosen Group
		foreach (var itemSpawner in ItemSpawnerGroups[SpawnGroupIndex].ItemSpawners) {
			itemSpawner.SpawnItems (LastTrailerVelocity, LastTrailerAngularVelocity);
		}
	}

	public void OnTrailerBreak (float breakForce)
	{
		SetLayerRecursively(gameObject,LayerMask.NameToLayer("AIVehicles"));
		SelfRigidbody.mass = 400;
		SelfRigidbody.drag = 2;
		SelfRigidbody.angularDrag = 5;
		IsTrailerBroken = true;
		TrailerSnapSound.Play ();
		VehicleManager.Instance.SetTrailerRepairButton (true);

		// The hint message and flashing button appear only on the first break, which GameManager
		// tracks.
		if (!GameManager.Instance.HasTrailerBeenBroke) {
			GameManager.Instance.HasTrailerBeenBroke = true;
			IngameMessageManager.Instance.ShowMessage ("Tap the repair button to re-attach the trailer!", 5.0f, 1.0f, true);
			GameManager.Instance.SetIngameRepairTrailerButtonFlashState(true);

		}
		// Worked example: id 0 with a top speed of 28 drops to 10 and keeps 1/1.4, about 71%, of
		// its drive force. Other ids leave the vehicle unchanged.
		switch (VehicleManager.Instance.ActiveVehicleId) {
			case 0:
				ConnectedVehicleController.maxDriveForce = InitialVehicleForce / 1.4f;
				ConnectedVehicleController.maxSpeedForward = InitialVehicleMaxSpeed / 2.8f;
				break;
			case 1:
				ConnectedVehicleController.maxDriveForce = InitialVehicleForce / 1.4f;
				ConnectedVehicleController.maxSpeedForward = InitialVehicleMaxSpeed / 2.0f;
				break;
			case 2:
				ConnectedVehicleController.maxDriveForce = InitialVehicleForce / 1.4f;
				ConnectedVehicleController.maxSpeedForward = InitialVehicleMaxSpeed / 1.8f;
				break;
			case 3:
				ConnectedVehicleController.maxDriveForce = InitialVehicleForce / 1.25f;
				ConnectedVehicleController.maxSpeedForward = InitialVehicleMaxSpeed / 1.8f;
				break;
		}
	}

	/// <summary>
	/// Applies the layer depth-first to the object and all of its descendants.
	/// </summary>
	void SetLayerRecursively (GameObject obj, int layer)
	{
		if( null == obj ) 
		{
			return;
		}
		
		obj.layer = layer;
		
		foreach( Transform child in obj.transform ) 
		{
			SetLayerRecursively( child.gameObject, layer );
		}
	}

	/// <summary>
	/// Lerps each part's X angle between its lowered and raised pose; e.g. id 0 at progress 0.5
	/// gives -39 degrees. Id 2 needs two entries in SpecialParts, and the other ids need one.
	/// </summary>
	void UpdateSpecialTransform ()
	{
		switch (VehicleManager.Instance.ActiveVehicleId) {
			case 0:
				SpecialParts [0].localEulerAngles = new Vector3 (Mathf.Lerp (-90.0f, 12.0f, SpecialProgress), 180.0f, 180.0f);
				break;
			case 1:
				SpecialParts [0].localEulerAngles = new Vector3 (Mathf.Lerp (-70.0f, -47.50f, SpecialProgress), 180.0f, 0.0f);
				break;
			case 2:
				SpecialParts [0].localEulerAngles = new Vector3 (Mathf.Lerp (-90.0f, -79.5f, SpecialProgress), 180.0f, 180.0f);
				SpecialParts [1].localEulerAngles = new Vector3 (Mathf.Lerp (-90.0f, -45.0f, SpecialProgress), 0.0f, 0.0f);
				break;
			case 3:
				SpecialParts [0].localEulerAngles = new Vector3 (Mathf.Lerp (-75.0f, 30.0f, SpecialProgress), 180.0f, 180.0f);
				break;
		}
	}
	
	void UpdateTransform (EVP.WheelData wd)
	{
	}
}
