/*
 * Moves and aims the on-foot player and runs the water hose effect. FixedUpdate moves the player
 * from the movement axes, then applies and clears the rotation that SetWantedRotationPlayer has
 * summed since the last step. MovePlayer keeps the player at eye height above ground, out of
 * obstacles, bobbing while walking and within rope reach of the active vehicle. Update ramps the
 * hose's particle emission and gravity toward on or off targets and drives the hose sound from the
 * flow level.
 */
using UnityEngine;

public class PlayerHandler : MonoBehaviour {
	public bool IsHoseActive { get; set; }
    public ParticleSystem WaterSystem;
	public Transform FireHose;
	public Transform CameraTransform;

    private ParticleSystem.EmissionModule WaterEmission;
    private ParticleSystem.MainModule WaterMainModule;

	private bool HeadbobRise = true;
	private float HeadbobVal = 0;
	public LayerMask GroundLayers;
	public LayerMask ObstacleLayers;
	public LayerMask ExitVehicleObstacleLayers;
	/// <summary>
	/// The base values are the particle curves' constants read in Awake; Update ramps the Cur
	/// values toward them.
	/// </summary>
	private float BaseWaterEmissionRate;
	private float CurWaterEmissionRate;
    private float BaseGravityModifier;
    private float CurGravityModifier;
    public AudioSource WaterHoseSound;

    /// <summary>
    /// Summed from input between physics steps; FixedUpdate uses it and then clears it.
    /// </summary>
    private Vector2 WantedRotation = Vector2.zero;

    void Awake() {
        if (WaterSystem != null)
        {
            WaterEmission = WaterSystem.emission;
            WaterMainModule = WaterSystem.main;
            BaseWaterEmissionRate = WaterEmission.rateOverTime.constant;
            BaseGravityModifier = WaterMainModule.gravityModifier.constant;
            ParticleSystem.MinMaxCurve CurveTemp = WaterEmission.rateOverTime;
            // Emission starts at 0, so no water flows until the hose is turned on.
            CurveTemp.constant = 0;
            WaterEmission.rateOverTime = CurveTemp;
            WaterEmission.enabled = true;
            // Ready marks the modules as cached; ForceDisableHose writes to the particle system
            // only when it is set.
            Ready = true;
        }
	}

    private bool Ready = false;

	void FixedUpdate() {
        Vector2 MoveDelta = Vector2.zero;
        MoveDelta.y = InputManager.Instance.GetAcceleration(InputManager.MovementType.Movement);
        MoveDelta.x = InputManager.Instance.GetHorizontalTurn(InputManager.MovementType.Movement);

		MovePlayer(MoveDelta);
		RotatePlayer(WantedRotation);

		WantedRotation = Vector2.zero;
	}

	private float LastYPos = 0;

	void Update() {
		if (IsHoseActive)
		{
			if (CurWaterEmissionRate < BaseWaterEmissionRate)
			{
				// Rises by 20 times the base rate per second, capped at base, so full flow takes
				// 1/20 s = 0.05 s.
				CurWaterEmissionRate = CurWaterEmissionRate + Time.deltaTime * 20 * BaseWaterEmissionRate >= BaseWaterEmissionRate ? BaseWaterEmissionRate : CurWaterEmissionRate + Time.deltaTime * 20 * BaseWaterEmissionRate;
				ParticleSystem.MinMaxCurve CurveTemp = WaterEmission.rateOverTime;
				CurveTemp.constant = CurWaterEmissionRate;
				WaterEmission.rateOverTime = CurveTemp;
			}
            if (CurGravityModifier > BaseGravityModifier)
            {
                // Falls by 100 times the base value per second, floored at the base value.
                CurGravityModifier = CurGravityModifier -Time.deltaTime * 100 * BaseGravityModifier <= BaseGravityModifier ? BaseGravityModifier : CurGravityModifier -Time.deltaTime * 100 * BaseGravityModifier;
                ParticleSystem.MinMaxCurve CurveTemp = WaterMainModule.gravityModifier;
                CurveTemp.constant = CurGravityModifier;
                WaterMainModule.gravityModifier = CurveTemp;
            }
		} else if (!IsHoseActive)
		{
			if (CurWaterEmissionRate > 0)
			{
				// Falls by half the base rate per second, so a full stream takes 2 s to stop; with
				// a base of 40, that is 20 per second.
				CurWaterEmissionRate = CurWaterEmissionRate -Time.deltaTime * 0.5f * BaseWaterEmissionRate <= 0 ? 0 : CurWaterEmissionRate -Time.deltaTime * 0.5f * BaseWaterEmissionRate;
				ParticleSystem.MinMaxCurve CurveTemp = WaterEmission.rateOverTime;
				CurveTemp.constant = CurWaterEmissionRate;
				WaterEmission.rateOverTime = CurveTemp;
			}
            if (CurGravityModifier < 1)
            {
                // Gravity climbs toward 1 by 10 times the base value per second while the flow
                // fades.
                CurGravityModifier = CurGravityModifier + Time.deltaTime * 10 * BaseGravityModifier >= 1 ? 1 : CurGravityModifier + Time.deltaTime * 10 * BaseGravityModifier;
                ParticleSystem.MinMaxCurve CurveTemp = WaterMainModule.gravityModifier;
                CurveTemp.constant = CurGravityModifier;
                WaterMainModule.gravityModifier = CurveTemp;
            }
		}


            // Vol is the flow as a fraction of base. Pitch follows it but stays at or above 0.5,
            // and the sound stops only once the flow reaches 0 with the hose off.
            float Vol = CurWaterEmissionRate / BaseWaterEmissionRate;
            if (Vol <= 0 && !IsHoseActive) {
                WaterHoseSound.Stop();
                return;
            }
            WaterHoseSound.pitch =  Mathf.Clamp(Vol, 0.5f, 1f);
            WaterHoseSound.volume = Vol;
	}

	public bool CanSpawnAtPosition(Vector3 Position)
	{
        // The spot counts as free when no collider on the exit-obstacle layers lies within a
        // sphere of radius 1.
        return !Physics.CheckSphere(Position, 1, ExitVehicleObstacleLayers);
	}

	public void SetSpawnPosition(Vector3 Position, Vector3 Forward)
	{
		transform.position = Position;
		transform.forward = Forward;
	}

    public void ToggleHose() {
        IsHoseActive = !IsHoseActive;
        // Turning the hose off leaves the sound playing; Update fades it with the flow and stops
        // it at zero.
        if (IsHoseActive && !WaterHoseSound.isPlaying)
        {
            WaterHoseSound.Play();
        }
	}
    public void ForceDisableHose() {
        IsHoseActive = false;

        WaterHoseSound.Stop();
        CurWaterEmissionRate = 0;
        CurGravityModifier = 1;
        if (Ready)
        {
            ParticleSystem.MinMaxCurve CurveTemp = WaterEmission.rateOverTime;
            CurveTemp.constant = CurWaterEmissionRate;
            WaterEmission.rateOverTime = CurveTemp;

            ParticleSystem.MinMaxCurve GRAVCurveTemp = WaterMainModule.gravityModifier;
            GRAVCurveTemp.constant = CurGravityModifier;
            WaterMainModule.gravityModifier = GRAVCurveTemp;
        }
	}

	public void MovePlayer(Vector2 Delta) {
		Vector3 WantedPosition = transform.position;

		WantedPosition += transform.forward * Delta.y;
		WantedPosition += transform.right * Delta.x;

		RaycastHit GroundHit = new RaycastHit();
		// Casts from 20 units above straight down for 100 units and keeps the player 1.5 units
		// above the hit; with no hit, the last height is held.
		if (Physics.Raycast(transform.position + Vector3.up * 20, Vector3.down, out GroundHit, 100, GroundLayers))
		{
			WantedPosition.y = GroundHit.point.y + 1.5f;
		} else
		{
			WantedPosition.y = LastYPos;
		}

		RaycastHit ObstacleHit = new RaycastHit();
		Vector3 MoveDirection = (WantedPosition - transform.position).normalized;
		// The check line runs from 1 unit behind the start to 1 unit past the target. On a hit, x
		// and z are set 1 unit out from the surface along its normal.
		Vector3 ObstacleCheckStart = transform.position - MoveDirection * 1f;
		Vector3 ObstacleCheckEnd = WantedPosition + (MoveDirection * 1f);
		if (Physics.Linecast(ObstacleCheckStart, ObstacleCheckEnd, out ObstacleHit, ObstacleLayers))
		{
			Vector3 WallHitPosition = ObstacleHit.point + ObstacleHit.normal * 1f;
			WantedPosition.x = WallHitPosition.x;
			WantedPosition.z = WallHitPosition.z;
		}

		LastYPos = WantedPosition.y;

        if (Mathf.Approximately(Delta.magnitude, 0)) {
            if (HeadbobVal > 0)
            {
                // With no input, the bob value eases back to 0 at 1 per second.
                HeadbobVal = HeadbobVal -Time.deltaTime <= 0 ? 0 : HeadbobVal -Time.deltaTime;
            } else if (HeadbobVal < 0) {
                HeadbobVal = HeadbobVal +Time.deltaTime >= 0 ? 0 : HeadbobVal +Time.deltaTime;
            }
        } else {
            // While moving, the bob swings between 1 and -0.5 at 7 times the input magnitude per
            // second; it is applied as 0.01 times this, at most 0.01 units up.
            HeadbobVal += (HeadbobRise ? Time.deltaTime : -Time.deltaTime) * (Delta.magnitude * 7);


            if (HeadbobRise && HeadbobVal >= 1) {
                HeadbobRise = false;
                HeadbobVal = 1;
            } else if (!HeadbobRise && HeadbobVal <= -.5f) {
                HeadbobRise = true;
                HeadbobVal = -.5f;
            }
        }
            




		Vector3 VehiclePosition = VehicleManager.Instance.GetActiveVehicle().Container.transform.position;
		float OldVehicleDistance = Vector3.Distance(transform.position, VehiclePosition);
		float NewVehicleDistance = Vector3.Distance(WantedPosition, VehiclePosition);
		// Movement is allowed when the player is already within rope range or the step doesn't
		// increase the distance to the vehicle, so a player beyond range can still walk back.
		if (OldVehicleDistance <= RopeHandler.Instance.MaxRopeDistance || NewVehicleDistance <= OldVehicleDistance) {
			transform.position = Vector3.Lerp(transform.position, WantedPosition, 7 *Time.deltaTime) + Vector3.up * HeadbobVal * 0.01f;
		} else {
			IngameMessageManager.Instance.ShowMessage("Hose at max length! Can't move any further from the fire truck! Get back in your fire truck and move it closer!", 5f, 1f, false);
		}
	}

	public void RotatePlayer(Vector2 Delta) {
		Vector3 WantedRotation = transform.eulerAngles + new Vector3(Mathf.Clamp(Delta.y, -90, 90), -Delta.x, 0);

		// Euler x lies in 0 to 360, so 90 to 180 clamps to 90 and 180 to 270 clamps to 270,
		// limiting pitch to 90 degrees each way. Example: 80 plus 20 gives 100, which is set to
		// 90.
		if (WantedRotation.x >= 90 && WantedRotation.x <= 180)
		{
			WantedRotation.x = 90;
		}
		if (WantedRotation.x >= 180 && WantedRotation.x <= 270)
		{
			WantedRotation.x = 270;
		}

		transform.eulerAngles = Vector3.Lerp(transform.eulerAngles, WantedRotation, 13 * Time.deltaTime);
	}

	public void SetWantedRotationPlayer(Vector2 Delta) {
		// Subtracted, so a positive delta turns the opposite way; scaled by frame time and the
		// game's sensitivity.
		WantedRotation -= Delta * Time.deltaTime * GameManager.Instance.RotationSensitivity;
	}

	public Vector3 GetPosition()
	{
		return transform.position;
	}

	public Quaternion GetRotation()
	{
		return transform.rotation;
	}

	public Vector3 GetCameraPosition()
	{
		return CameraTransform.position;
	}

	public Quaternion GetCameraRotation()
	{
		return CameraTransform.rotation;
	}
}
