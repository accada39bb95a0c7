using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's vehicles: which one is active, spawning it with its trailer hitched, the driving
/// input handed to its controller, miles driven and the unlock rules of the vehicle-select screen.
/// </summary>
public class VehicleManager : MonoBehaviour
{
	public enum SirenTypes
	{
	}

	public static VehicleManager Instance;

	public List<VehicleData> Vehicles = new List<VehicleData>();
	public int ActiveVehicleId;

	public UISprite SpecialActionButtonSprite;
	public GameObject RepairTrailerButton;

	public float TotalDriveDistance { get; private set; }
	public float TotalDriveDistanceSession { get; private set; }

	const float MetresPerMile = 1609.344f;

	// Trailer pose relative to its vehicle as laid out in the scene, one per vehicle.
	Vector3[] TrailerOffsets;
	Quaternion[] TrailerRotations;

	bool WasDriving;

	void Awake()
	{
		Instance = Instance == null ? this : Instance;

		TrailerOffsets = new Vector3[Vehicles.Count];
		TrailerRotations = new Quaternion[Vehicles.Count];
		for (int i = 0; i < Vehicles.Count; i++)
		{
			VehicleData Vehicle = Vehicles[i];
			if (Vehicle.TrailerControl != null)
			{
				Transform Body = Vehicle.SelfRigidbody.transform;
				TrailerOffsets[i] = Body.InverseTransformPoint(Vehicle.TrailerControl.transform.position);
				TrailerRotations[i] = Quaternion.Inverse(Body.rotation) * Vehicle.TrailerControl.transform.rotation;
			}
			Vehicle.Mileage = PlayerPrefs.GetFloat("VehicleMileage" + i, 0f);
		}
		TotalDriveDistance = PlayerPrefs.GetFloat("TotalDriveDistance", 0f);
	}

	public VehicleData GetActiveVehicle()
	{
		if (ActiveVehicleId < 0 || ActiveVehicleId >= Vehicles.Count)
			return null;

		return Vehicles[ActiveVehicleId];
	}

	public void HideAllVehicles()
	{
		foreach (VehicleData Vehicle in Vehicles)
		{
			Vehicle.Container.SetActive(false);
			if (Vehicle.TrailerContainer != null)
				Vehicle.TrailerContainer.SetActive(false);
		}
	}

	public void SpawnVehicle(VehicleData Vehicle, Vector3 Position, Quaternion Rotation)
	{
		ActiveVehicleId = Vehicles.IndexOf(Vehicle);

		Vehicle.Container.SetActive(true);
		if (Vehicle.TrailerContainer != null)
			Vehicle.TrailerContainer.SetActive(true);

		Rigidbody Body = Vehicle.SelfRigidbody;
		Body.transform.position = Position;
		Body.transform.rotation = Rotation;
		Body.velocity = Vector3.zero;
		Body.angularVelocity = Vector3.zero;

		if (Vehicle.CarScript != null)
			Vehicle.CarScript.RepairVehicle();

		if (Vehicle.TrailerControl != null)
		{
			if (Vehicle.TrailerControl.IsTrailerBroken)
				Vehicle.TrailerControl.ResetTrailer();
			RebuildJoint(Vehicle, false);
			if (Vehicle.TrailerControl.ItemSpawnerGroups.Count > 0)
				Vehicle.TrailerControl.SpawnTrailerItems();
		}
		SetTrailerRepairButton(false);

		CameraManager.Instance.SetFollowTarget(Vehicle.SelfRigidbody);
	}

	/// <summary>
	/// Signed speed of the active vehicle in km/h (EVP gives m/s).
	/// </summary>
	public float GetSpeed()
	{
		VehicleData Vehicle = GetActiveVehicle();
		if (Vehicle == null || Vehicle.CarScript == null)
			return 0f;

		return Vehicle.CarScript.GetSpeed() * 3.6f;
	}

	/// <summary>
	/// Sets the active vehicle upright where it stands; a hitched trailer is put back behind it.
	/// </summary>
	public void FlipVehicle()
	{
		VehicleData Vehicle = GetActiveVehicle();
		if (Vehicle == null || Vehicle.CarScript == null)
			return;

		Vehicle.CarScript.FlipVehicle();
		if (Vehicle.TrailerControl != null && !Vehicle.TrailerControl.IsTrailerBroken)
			RebuildJoint(Vehicle, false);
	}

	public void DestroyJoint(VehicleData Vehicle)
	{
		if (Vehicle.CarScript == null)
			return;

		ConfigurableJoint Joint = Vehicle.CarScript.SelfJoint != null ? Vehicle.CarScript.SelfJoint : Vehicle.SelfRigidbody.GetComponent<ConfigurableJoint>();
		if (Joint != null)
			Destroy(Joint);

		Vehicle.CarScript.SelfJoint = null;
	}

	/// <summary>
	/// Hitches the trailer to the vehicle (null: the active one) with a new joint. RestoreVelocities:
	/// the old hitch broke in a glitchy collision while held unbreakable, so the trailer stays where it
	/// is, gets its last motion back and is held unbreakable again; otherwise it is put behind the
	/// vehicle at its scene pose, moving with it.
	/// </summary>
	public void RebuildJoint(VehicleData Vehicle, bool RestoreVelocities)
	{
		if (Vehicle == null)
			Vehicle = GetActiveVehicle();
		if (Vehicle == null || Vehicle.TrailerControl == null || Vehicle.CarScript == null)
			return;

		int Id = Vehicles.IndexOf(Vehicle);
		Rigidbody Body = Vehicle.SelfRigidbody;
		Transform Trailer = Vehicle.TrailerControl.transform;
		Rigidbody TrailerBody = Trailer.GetComponent<Rigidbody>();

		DestroyJoint(Vehicle);

		if (!RestoreVelocities)
		{
			Trailer.position = Body.transform.TransformPoint(TrailerOffsets[Id]);
			Trailer.rotation = Body.transform.rotation * TrailerRotations[Id];
			TrailerBody.velocity = Body.velocity;
			TrailerBody.angularVelocity = Vector3.zero;
		}

		// The hitch sits halfway between the two bodies.
		ConfigurableJoint Joint = Body.gameObject.AddComponent<ConfigurableJoint>();
		Joint.autoConfigureConnectedAnchor = false;
		Joint.connectedBody = TrailerBody;
		Joint.anchor = TrailerOffsets[Id] * 0.5f;
		Joint.connectedAnchor = Trailer.InverseTransformPoint(Body.transform.TransformPoint(Joint.anchor));
		Joint.xMotion = ConfigurableJointMotion.Locked;
		Joint.yMotion = ConfigurableJointMotion.Locked;
		Joint.zMotion = ConfigurableJointMotion.Locked;
		// A new joint never breaks; ids 0 to 3 get their own force.
		VehicleHandler.SetTrailerBreakForce(Joint, Id);

		Vehicle.CarScript.SelfJoint = Joint;
		Vehicle.CarScript.LinkedTrailer = Trailer.gameObject;

		if (RestoreVelocities)
		{
			Vehicle.TrailerControl.RestoreLastVelocities();
			Vehicle.CarScript.MarkUnbreakableTrailer(5);
		}
	}

	/// <summary>
	/// The repair button: undoes the break and hitches the trailer behind the vehicle again.
	/// </summary>
	public void RepairTrailer()
	{
		VehicleData Vehicle = GetActiveVehicle();
		if (Vehicle == null || Vehicle.TrailerControl == null)
			return;

		Vehicle.TrailerControl.ResetTrailer(true);
		RebuildJoint(Vehicle, false);
		SetTrailerRepairButton(false);
		GameManager.Instance.SetIngameRepairTrailerButtonFlashState(false);
	}

	/// <summary>
	/// The special action button: raises or lowers the active trailer's loader.
	/// </summary>
	public void ToggleSpecialAction()
	{
		VehicleData Vehicle = GetActiveVehicle();
		if (Vehicle != null && Vehicle.TrailerControl != null)
			Vehicle.TrailerControl.ToggleSpecialAction();
	}

	public void SetSpecialActionButtonSprite(string SpriteName)
	{
		SpecialActionButtonSprite.spriteName = SpriteName;
	}

	public void SetTrailerRepairButton(bool IsShown)
	{
		RepairTrailerButton.SetActive(IsShown);
	}

	public void SaveDriveDistance()
	{
		PlayerPrefs.SetFloat("TotalDriveDistance", TotalDriveDistance);
		for (int i = 0; i < Vehicles.Count; i++)
		{
			PlayerPrefs.SetFloat("VehicleMileage" + i, Vehicles[i].Mileage);
		}
		PlayerPrefs.Save();
	}

	public bool HasEnoughCash(int Id)
	{
		return !Vehicles[Id].unlockAt200Dollars || CashManager.hasHadEnoughCash;
	}

	public bool HasEnoughMiles(int Id)
	{
		return MilesNeededVehicle(Id) <= 0f;
	}

	public float MilesNeededVehicle(int Id)
	{
		return Mathf.Max(0f, Vehicles[Id].MilageNeededToUse - TotalDriveDistance);
	}

	public bool HasEnoughJobs(int Id)
	{
		return JobsNeededVehicle(Id) <= 0;
	}

	public int JobsNeededVehicle(int Id)
	{
		return Mathf.Max(0, Vehicles[Id].JobsNeededToUse - SaveDataManager.Instance.PlayerAnalytics.TotalJobsCompleted);
	}

	// Pro: a purchase or a premium build.
	bool IsPro
	{
		get { return SaveDataManager.Instance.PlayerAnalytics.HasPurchasedAnything || GameManager.Instance.IsPremiumBuild; }
	}

	public bool HasNeededProStatus(int Id)
	{
		return !Vehicles[Id].ProNeededToUse || IsPro;
	}

	/// <summary>Pro unlocks every vehicle; else all four rules must be met.</summary>
	public bool CanUseVehicle(int Id)
	{
		return IsPro || (HasEnoughCash(Id) && HasEnoughMiles(Id) && HasEnoughJobs(Id) && HasNeededProStatus(Id));
	}

	/// <summary>A tap on a vehicle card: that vehicle becomes the active one if it can be used.</summary>
	public void SelectVehicle(int Id)
	{
		if (CanUseVehicle(Id))
			ActiveVehicleId = Id;
	}

	void Update()
	{
		bool IsDriving = ScreenManager.Instance.IsIngame() && !GameManager.Instance.IsPaused;
		VehicleData Vehicle = GetActiveVehicle();

		if (IsDriving && Vehicle != null && Vehicle.Container.activeInHierarchy)
		{
			float Miles = Vehicle.SelfRigidbody.velocity.magnitude * Time.deltaTime / MetresPerMile;
			TotalDriveDistance += Miles;
			TotalDriveDistanceSession += Miles;
			Vehicle.Mileage += Miles;
		}
		else if (WasDriving)
		{
			SaveDriveDistance();
		}
		WasDriving = IsDriving;

		if (Vehicle != null && Vehicle.CarScript != null && Vehicle.CarScript.SelfVehicleController != null)
			HandInput(Vehicle.CarScript.SelfVehicleController, IsDriving && GameManager.Instance.IsInVehicleMode && !ControllerStopTimer.DoStopController);
	}

	/// <summary>
	/// Forward/reverse on one axis as EVP's standard input does: against the motion it brakes.
	/// </summary>
	void HandInput(EVP.VehicleController Controller, bool HasInput)
	{
		float Accel = 0f, Steer = 0f;
		if (HasInput)
		{
			Accel = InputManager.Instance.GetAcceleration(InputManager.MovementType.Both);
			if (GameManager.Instance.SelectedControlMethod == GameManager.ControlMethods.Tilt && !InputManager.Instance.IsControllerActive)
				Steer = AccelerometerManager.Instance.GetTiltSteering();
			else
				Steer = InputManager.Instance.GetHorizontalTurn(InputManager.MovementType.Both);
		}

		float Forward = Mathf.Max(0f, Accel), Reverse = Mathf.Max(0f, -Accel);
		if (Controller.speed > 0.1f)
		{
			Controller.throttleInput = Forward;
			Controller.brakeInput = Reverse;
		}
		else if (Controller.speed < -0.1f)
		{
			Controller.throttleInput = -Reverse;
			Controller.brakeInput = Forward;
		}
		else
		{
			Controller.throttleInput = Reverse > 0.1f ? -Reverse : Forward;
			Controller.brakeInput = 0f;
		}
		Controller.steerInput = Steer;
		Controller.handbrakeInput = HasInput ? InputManager.Instance.TouchHandbrake : 0f;
	}

	void OnApplicationQuit()
	{
		SaveDriveDistance();
	}
}
