/*
 * Caches the vehicle's physics and EVP components and its spawn pose in Awake, then resets to that
 * pose in Start. On map 0, Update wraps the vehicle across the square map edges through
 * SeamlessTeleport. Touching an AI-tagged object makes the hitch joint unbreakable for a few
 * physics steps, after which FixedUpdate restores its break force. Joint breaks go to the linked
 * trailer or trigger a joint rebuild.
 */
using UnityEngine;

public class VehicleHandler : MonoBehaviour
{
	public Rigidbody SelfRigidbody { get; set; }
	public EVP.VehicleController SelfVehicleController { get; set; }
	public EVP.VehicleDamage SelfVehicleDamage { get; set; }
	public WaterCollisionHandler SelfWaterCollisionHandler { get; set; }
	public EVP.VehicleAudio SelfVehicleAudio { get; set; }
	public EVP.VehicleTireEffects SelfVehicleTireEffects { get; set; }
	public float CurrentSpeed { get; private set; }
	public ConfigurableJoint SelfJoint { get; set; }

	Vector3 SpawnPosition;
	Quaternion SpawnRotation;

	public GameObject LinkedTrailer;

	/// <summary>
	/// Physics steps left before the hitch's normal break force returns; it is only counted down
	/// while IsTrailerUnbreakable is set.
	/// </summary>
	int FixedUpdatesUntilBreakable;

	/// <summary>
	/// Side length of the square wrap area centred on the origin; zero or less disables wrapping.
	/// </summary>
	public float MapSize = 4496f;

	void UpdateVehicleController()
	{
		SelfVehicleController = GetComponent<EVP.VehicleController>();
	}

	void Awake()
	{
		SelfRigidbody = GetComponent<Rigidbody>();
		SelfVehicleController = GetComponent<EVP.VehicleController>();
		SelfVehicleDamage = GetComponent<EVP.VehicleDamage>();
		SelfWaterCollisionHandler = GetComponent<WaterCollisionHandler>();
		SelfVehicleAudio = GetComponent<EVP.VehicleAudio>();
		SelfVehicleTireEffects = GetComponent<EVP.VehicleTireEffects>();
		SpawnPosition = transform.position;
		SpawnRotation = transform.rotation;
		SelfJoint = GetComponent<ConfigurableJoint>();
	}

	void Start()
	{
		ResetVehicle();
	}

	void Update()
	{
		if (GameManager.Instance.ActiveMapID == 0)
		{
			Vector3 pos = transform.position;
			if (MapSize > 0f && (pos.x >= MapSize / 2f || pos.x <= -MapSize / 2f || pos.z >= MapSize / 2f || pos.z <= -MapSize / 2f))
			{
				// With MapSize 4496 the edges sit at ±2248, so x = 2250 gives an offset of -4496
				// on x and moves the vehicle to about -2246.
				Vector3 WrapOffset = Vector3.zero;
				if (pos.x > MapSize / 2f) WrapOffset.x -= MapSize;
				else if (pos.x < -MapSize / 2f) WrapOffset.x += MapSize;

				if (pos.z > MapSize / 2f) WrapOffset.z -= MapSize;
				else if (pos.z < -MapSize / 2f) WrapOffset.z += MapSize;

				GameManager.Instance.SeamlessTeleport(WrapOffset);
			}
		}
	}

	public bool IsTrailerUnbreakable { get; set; }
	/// <summary>
	/// Does nothing without a hitch joint; otherwise infinite break force keeps the trailer
	/// attached until FixedUpdate has counted FixedUpdates steps down.
	/// </summary>
	public void MarkUnbreakableTrailer(int FixedUpdates)
	{
		if (SelfJoint != null)
		{
			IsTrailerUnbreakable = true;
			FixedUpdatesUntilBreakable = FixedUpdates;
			SelfJoint.breakForce = float.PositiveInfinity;
		}
	}

	void FixedUpdate()
	{
		if (SelfJoint != null && IsTrailerUnbreakable)
		{
			FixedUpdatesUntilBreakable--;
			if (FixedUpdatesUntilBreakable <= 0)
			{
				// Uses the active vehicle's id, not this object's; an id outside 0 to 3 leaves the
				// joint at infinite force.
				SetTrailerBreakForce(SelfJoint, VehicleManager.Instance.ActiveVehicleId);
				FixedUpdatesUntilBreakable = 0;
				IsTrailerUnbreakable = false;
			}
		}
	}

	/// <summary>
	/// The hitch's break force for a vehicle id; other ids leave the joint's force as it is.
	/// </summary>
	public static void SetTrailerBreakForce(ConfigurableJoint Joint, int VehicleId)
	{
		switch (VehicleId)
		{
			case 0: Joint.breakForce = 500000; break;
			case 1: Joint.breakForce = 500000; break;
			case 2: Joint.breakForce = 500000; break;
			case 3: Joint.breakForce = 750000; break;
		}
	}

	public void OnCollisionEnter(Collision CollisionData)
	{
		if (CollisionData.collider.CompareTag("AI"))
		{
			// Holds the hitch for five physics steps after touching anything tagged "AI"; crashes cost tip.
			MarkUnbreakableTrailer(5);
			FireMissionManager.Instance.stuntManager.HitAnotherCar();
		}
		else if (CollisionData.collider.GetComponentInParent<Pedestrian>() != null)
		{
			FireMissionManager.Instance.stuntManager.HitPedestrian();
		}
		else if (CollisionData.collider.GetComponentInParent<CobjectBuilding>() != null)
		{
			FireMissionManager.Instance.stuntManager.HitBuilding();
		}
	}

	public void OnJointBreak(float breakForce)
	{
		if (LinkedTrailer != null)
		{
			// A finite force means a real break, which the trailer handles; an infinite one means
			// the joint was meant to hold, so VehicleManager rebuilds it.
			if (SelfJoint.breakForce != float.PositiveInfinity)
			{
				if (breakForce == 0)
				{
					Destroy(GetComponent<ConfigurableJoint>());
				}

				LinkedTrailer.GetComponent<TrailerController>().OnTrailerBreak(breakForce);
			}
			else
			{
				VehicleManager.Instance.RebuildJoint(null, true);
			}
		}
	}

	public void FlipVehicle()
	{
		if (SelfRigidbody != null)
		{
			SelfRigidbody.velocity = Vector3.zero;
			SelfRigidbody.angularVelocity = Vector3.zero;
		}

		// Keeps only the heading, zeroing pitch and roll to stand the vehicle upright where it is.
		float NewAngle = GetFixedDegrees(transform.rotation.eulerAngles.y);
		transform.rotation = Quaternion.Euler(new Vector3(0, NewAngle, 0));
	}

	public void ResetVehicle()
	{
		// The spawn pose is only restored when a rigidbody exists, but repair runs either way.
		if (SelfRigidbody != null)
		{
			SelfRigidbody.velocity = Vector3.zero;
			SelfRigidbody.angularVelocity = Vector3.zero;
			transform.position = SpawnPosition;
			transform.rotation = SpawnRotation;
		}

		RepairVehicle();
	}

	public void RepairVehicle()
	{
		if(SelfVehicleDamage != null)
		{
			SelfVehicleDamage.Repair();
		}
	}

	public float GetSpeed()
	{
		if(SelfVehicleController != null)
		{
			return SelfVehicleController.speed;
		}

		return 0f;
	}

	public float GetMaxSpeed()
	{
		// Re-fetches the controller first, so a controller added or replaced after Awake is still
		// read; GetSpeed uses the cached one.
		UpdateVehicleController();

		if (SelfVehicleController != null)
		{
			return SelfVehicleController.maxSpeedForward;
		}

		return 0f;
	}

	public float GetRollDegrees()
	{
		if(SelfRigidbody != null)
		{
			return GetFixedDegrees(SelfRigidbody.transform.localEulerAngles.z);
		}

		return 0;
	}

	public float GetPitchDegrees()
	{
		if (SelfRigidbody != null)
		{
			return GetFixedDegrees(SelfRigidbody.transform.localEulerAngles.x);
		}

		return 0;
	}

	/// <summary>
	/// Maps any angle into (-180, 180]: 370 becomes 10, -190 becomes 170, 270 becomes -90 and 360
	/// becomes 0.
	/// </summary>
	public float GetFixedDegrees(float Angle)
	{
		for (; Angle < 0; Angle += 360) ;
		for (; Angle > 360; Angle -= 360) ;

		if (Angle > 180) Angle -= 360;

		return Angle;
	}
}
