using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraManager : MonoBehaviour {

	public enum CameraMode {
		Menu,
		Cutscene,
		IngameDriving,
		IngameWalking
	}

	public static Transform overrideObject;

	//Only one is created in the game
	public static CameraManager Instance;

	Vector3 LastPosition = Vector3.zero;
	Vector3 LastVelocity = Vector3.zero;

	public Camera MainCamera; //The camera this script attachs to
	public WaterDetectionHandler MainCameraWaterDetectionHandler { get; set; } //For underwater effect
	public GameObject UnderwaterUIOverlay; //UI to enable/disable

	public CameraMode CurrentCameraMode { get; set; } //Which mode the camera is in

	public int CameraAngle; //FP, TP, default
	float LastTargetAngle; //For rotating the camera to behind the player's car

	bool UnderwaterEffectActive;

	float ActiveFOVFull = 60f;
	bool IsHalfFOVMode;

	//The object the camera is following (player or vehicle)
	Rigidbody ActiveFollowTarget;

	//Skybox things
	public Transform SkyboxTransform;
	public float WaitTimeForAutoControl = 5f;
	public float LerpSpeed = 10f;
	public float ManualZoomChange;
	public float ManualHeightChange;
	float ManualAngleChange;
	float ManualControlTimer;

	public List<Vector3> positions = new List<Vector3>();
	public List<Quaternion> rotations = new List<Quaternion>();

	Vector3 VelocityOverride; //Velocity custom override...
	bool UseVelocityOverride; //Is it active?
	bool HasBeenTeleported;

	float LookChangePercent; //How much to look up or down (slope)
	bool VeloFromTireSkid; //If this is enabled, the override won't turn off with the skidding
	float decelerateLerp = 1f;

	Vector3 lastRelativeVector = Vector3.zero;
	Quaternion trailingRotation = Quaternion.identity;

	//Analytics
	bool HasCameraAngleBeenChangedThisSession;
	float TimeSinceLastCameraAnalyticsLog;

	private void Awake() {
		//Set instance reference
		Instance = (Instance == null) ? this : Instance;

		//Start getting information about the main camera's WDH
		MainCameraWaterDetectionHandler = MainCamera.GetComponent<WaterDetectionHandler>();

		//Start in the menu
		SetCameraMode(CameraMode.Menu);
	}

	private void Start() {
		//Play menu music
		if(SoundManager.Instance != null)
			SoundManager.Instance.PlaySound(SoundManager.SoundList.MenuMusic);

		//Find our camera angle preference
		if(PlayerPrefs.HasKey("CameraAngle"))
			CameraAngle = PlayerPrefs.GetInt("CameraAngle");
	}

	public void SetCameraFarViewDistance(float WantedDistance) {

		MainCamera.farClipPlane = WantedDistance;

	}

	public void SetSkyboxScale(Vector3 WantedScale) {

		SkyboxTransform.localScale = WantedScale;

	}

	public void SetCameraFOV(float Amount) {

		ActiveFOVFull = Amount;
		MainCamera.fieldOfView = Amount;

		UpdateFOV(IsHalfFOVMode);

	}
	
	public void UpdateFOV(bool UseHalfed) {

		//Half the camera change (above FOV of 60)
		float SpeedFOVChange = ActiveFOVFull - 60f;

		IsHalfFOVMode = UseHalfed;
		// Only the part of the FOV above 60 is halved. For example, a full FOV of 80 gives 70 in
		// half mode, and 40 gives 50.
		MainCamera.fieldOfView = 60f + (SpeedFOVChange * ((UseHalfed) ? 0.5f : 1f));

	}

	//Used for cutscenes, first person mode, etc
	public void SetCameraMode(CameraMode RequestedMode) {

		//First change theactive mode
		CurrentCameraMode = RequestedMode;

		MainCamera.nearClipPlane = 0.1f;
		// The order matters: the half-mode flag is cleared first, so SetCameraFOV(60) then applies
		// a full 60.
		UpdateFOV(false);
		SetCameraFOV(60);

		//Sort out music
		switch(RequestedMode) {

			case CameraMode.Menu:
				if(SoundManager.Instance != null)
					SoundManager.Instance.UnPauseSound(SoundManager.SoundList.MenuMusic);
			break;

			case CameraMode.IngameDriving:
				if(SoundManager.Instance != null)
					SoundManager.Instance.PauseSound(SoundManager.SoundList.MenuMusic);
			break;

			case CameraMode.IngameWalking:
				if(SoundManager.Instance != null)
					SoundManager.Instance.PauseSound(SoundManager.SoundList.MenuMusic);
			break;

		}

	}

	private void Update() {

		// When an override object is set, the camera only turns to face it. Analytics, underwater
		// checks and the manual timer pause until it is cleared.
		if(overrideObject != null) {

			MainCamera.transform.LookAt(overrideObject);
			return;

		}

		//Analytics stuff
		TimeSinceLastCameraAnalyticsLog += Time.deltaTime;
		// Logs one event per 60 s of play, labelled by whether the player changed angle this
		// session. NextCameraAngle resets the counter so the next minute starts fresh.
		if(TimeSinceLastCameraAnalyticsLog >= 60f) {
		
			TimeSinceLastCameraAnalyticsLog = 0f;

			if(HasCameraAngleBeenChangedThisSession)
				GoogleAnalytics.Instance.LogEvent("Camera Stats", "Time in mode (Changed this session)", "Camera angle " + CameraAngle.ToString(), 1);
			else
				GoogleAnalytics.Instance.LogEvent("Camera Stats", "Time in mode (Unchanged this session)", "Camera angle " + CameraAngle.ToString(), 1);

		}

		//Always check for underwater...
		if(MainCameraWaterDetectionHandler.IsInWater)
			SetUnderwaterEffects(true);
		else
			SetUnderwaterEffects(false);

		if(ManualControlTimer > 0f) {

			// Unscaled time keeps the auto-return delay independent of time scale. On expiry only
			// the angle offset is cleared; zoom and height are kept.
			ManualControlTimer -= Time.unscaledDeltaTime;
			if(ManualControlTimer <= 0f)
				ResetManualCameraMovement(false);

		}

	}

	private void FixedUpdate() {

		if(overrideObject != null)
			return;

		switch(CurrentCameraMode) {

			case CameraMode.IngameDriving:

				switch(CameraAngle) {

					case 0:
					case 2:
					case 3:
						// Angles 0, 2 and 3 share the fixed-step path. The small Y offset moves
						// the measured position so LastPosition tracks slightly above the target.
						if(VehicleManager.Instance.GetActiveVehicle() != null)
							UpdateIngameCam(MainCamera.transform, ActiveFollowTarget, new Vector3(0f, 0.01f, 0f), 1f, true, true);
					break;

					case 1: //FP, follow the vehicle's first person point
						// Angle 1 reads the active vehicle with no null check, unlike the branch
						// above. LateUpdate also lerps this transform.
						MainCamera.transform.position = VehicleManager.Instance.GetActiveVehicle().Camera1stPersonTransform.position;
						MainCamera.transform.rotation = Quaternion.Lerp(MainCamera.transform.rotation, VehicleManager.Instance.GetActiveVehicle().Camera1stPersonTransform.rotation, 8f * Time.deltaTime);
					break;

					case 4:
						// Angle 4 passes the frame delta as LerpValue, so its smoothing also
						// scales with frame time on top of the fixed step.
						UpdateIngameCam(MainCamera.transform, ActiveFollowTarget, Vector3.zero, Time.deltaTime, true, true);
					break;

				}

			break;

		}

	}

	//Manual camera control
	public void MoveAngleDelta(float Delta) {

		// The delta is scaled by frame time, so the same swipe turns the camera the same amount at
		// any frame rate.
		ManualAngleChange -= Delta * 2850f * Time.deltaTime;
		ManualControlTimer = WaitTimeForAutoControl;

	}

	public void MoveZoomDelta(float Delta) {

		ManualZoomChange += Delta * 170f * Time.deltaTime;
		// Zoom is kept within [-2, 20] added units and height within [-2, 5]. Every input restarts
		// the auto-control timer.
		ManualZoomChange = Mathf.Clamp(ManualZoomChange, -2f, 20f);
		ManualControlTimer = WaitTimeForAutoControl;

	}

	public void MoveHeightDelta(float Delta) {

		ManualHeightChange -= Delta * 180f * Time.deltaTime;
		ManualHeightChange = Mathf.Clamp(ManualHeightChange, -2f, 5f);
		ManualControlTimer = WaitTimeForAutoControl;

	}

	//CAMERA MOVEMENT OVERHAUL

	//From spawn camera
	public void SetInitialCamera(Transform VehicleTransform) {
		EnableOverrideVelocity(VehicleTransform.forward);
		StartCoroutine(WaitToDisableVelocityOverride());
		// The spawn placement runs unsmoothed on the frame path, with the look point raised 1.5.
		UpdateIngameCam(MainCamera.transform, ActiveFollowTarget, new Vector3(0f, 1.5f, 0f), 1f, false, true);
	}

	IEnumerator WaitToDisableVelocityOverride() { //Delay it 2 seconds after being in the air (looks bad directly released)
		// The coroutine waits one frame before the 2 s timer starts, so the timer counts from the
		// next frame.
		yield return null; //We have to wait a frame apparently??!?!?

		yield return new WaitForSeconds(2f);
		DisableOverrideVelocity();
	}

	//From vehicle manager, so external things like spawning don't affect the camera
	public void EnableOverrideVelocity(Vector3 WantedVelocity, bool TireSkid = false) {

		UseVelocityOverride = true;
		VelocityOverride = WantedVelocity; //Force it into camera
		VeloFromTireSkid = TireSkid;

	}

	public void DisableOverrideVelocity(bool TireSkid = false) {

		// A skid release only clears an override that a skid started; a plain release always
		// clears it.
		if(!TireSkid || VeloFromTireSkid)
			UseVelocityOverride = false;

	}

	/// <summary>
	/// Places the camera behind the target along its reversed velocity, or its reversed forward
	/// when slower than 1 unit/s. Special trailing vectors cover flipped or steeply pitched
	/// targets. A jump over 50 units (squared 2500) moves the camera instantly.
	/// </summary>
	public void UpdatePosition(Transform camTransform, Rigidbody rbTarget, Vector3 targetOffset, float LerpValue = 1f, bool DoLerp = true) {

		if(rbTarget == null) //Don't even bother...
			return;

		Rigidbody other = rbTarget;

		Rigidbody self = camTransform.GetComponent<Rigidbody>();

		//Trailing of target, like a geodesic minimal sort of
		Vector3 trailingVector = other.velocity * -1;
		if(other.velocity.magnitude < 1f)
			trailingVector = other.transform.forward * -1;

		//Special cases
		bool useLowFollow = false;
		bool useMidFollow = false;
		bool useHighFollow = false;
		float forwardX = other.transform.forward.x;
		float forwardY = other.transform.forward.y;
		bool isInAir = false;
		bool isFacingDown = false;
		isInAir = Mathf.Abs(forwardY) > 0.5f && Mathf.Abs(forwardY + forwardY) > Mathf.Abs(forwardX) + Mathf.Abs(forwardY);
		isFacingDown = other.transform.up.y < -0.1f;

		// returnCameraAfterReversing latches true the first time the target faces down. It is only
		// cleared inside the in-air branch, which needs the flag to be false, so in the code shown
		// it is never reset once set.
		if(isFacingDown && !returnCameraAfterReversing) {

			useHighFollow = true;
			trailingVector = (other.transform.up * 2f) + (other.transform.forward * -1f);
			returnCameraAfterReversing = true;

		} else if(isInAir && !returnCameraAfterReversing) {

			if(Mathf.Abs(forwardY) > 0.94f) {

				useLowFollow = true;
				trailingVector = (other.transform.up) + (other.transform.forward * -1f);

			} else {

				useMidFollow = true;
				trailingVector = (other.transform.up * 0.2f) + (other.transform.forward * -0.8f);

			}

			trailingVector.Normalize();
			returnCameraAfterReversing = false;

		} else {

			trailingVector.Scale(new Vector3(1f, 0f, 1f)); //Move it to flat on the floor
			trailingVector.Normalize();

		}

		//Handle more special cases for height/distance
		float WantedDistance = VehicleManager.Instance.GetActiveVehicle().defaultCameraDistance;
		float WantedHeight = VehicleManager.Instance.GetActiveVehicle().defaultCameraHeight;

		if(CameraAngle == 2) //Default is just a little higher
			WantedHeight *= 1.5f;

		if(CameraAngle == 3) //Default is just a little higher
			WantedHeight *= 2f;

		if(useHighFollow) { //Continue to look at pitched forward vehicle

			trailingVector *= WantedDistance * 1f;
			trailingVector -= Vector3.up * WantedHeight * 1f;

		} else if(useMidFollow) {

			trailingVector *= WantedDistance * 2f;

		} else if(useLowFollow) {

			trailingVector *= WantedDistance * 3f;

		} else if(returnCameraAfterReversing) { //Drive back/forwards smoothly (not going backwards)

			// While latched, the trailing vector is negated, which puts the camera on the opposite
			// side at 1.4x distance.
			trailingVector *= -WantedDistance * 1.4f;
			trailingVector += Vector3.up * WantedHeight;

		} else { //Full 360 following and look at

			trailingVector *= WantedDistance;

			//Raise camera
			trailingVector += Vector3.up * WantedHeight;

		}

		//Smooth from last rotation that we were going in
		trailingVector = Vector3.Lerp(lastRelativeVector, trailingVector, LerpValue * Time.deltaTime);
		lastRelativeVector = trailingVector;

		Vector3 trailingPos = other.position + trailingVector;

		float LerpMultiplier = LerpValue;
		float VehicleSpeedKPH = Mathf.Abs(VehicleManager.Instance.GetSpeed());
		LerpMultiplier += VehicleSpeedKPH; //Quick responsiveness when fast

		bool instantMovement = false;
		//Squared distance to see if the distance needs to be in the teens or so
		//For teleports and collisions
		if((trailingPos - self.position).sqrMagnitude > 2500f)
			instantMovement = true;

		//If we want to disable this new smoothness
		bool legacyMovement = false;
		if(legacyMovement || instantMovement)
			self.MovePosition(other.position + trailingVector);
		else {
			//Do idea used in https://forum.unity.com/threads/damped-lerp.618238/
			//This is for framerate independent smoothening, which is a lot smoother
			Vector3 wantedSmoothVector = ((trailingPos - self.position) * LerpMultiplier * Time.deltaTime);
			wantedSmoothVector += self.position;

			self.MovePosition(wantedSmoothVector);
		}

	}

	public void UpdateRotation(Transform camTransform, Rigidbody rbTarget, Vector3 targetOffset, float LerpValue = 1f, bool DoLerp = true) {

		if(rbTarget == null) //Don't even bother...
			return;

		//Test for upside down yaw
		float wantedUpsideDown = 0f;
		float lerpUpsideDown = 0f;

		float wantedPitch = 0f;
		float wantedYaw = 0f;

		Rigidbody other = rbTarget;

		//NEW - from https://forum.unity.com/threads/how-to-calculate-the-rotation-around-a-point-based-on-mouse-delta-movement.501097/#post-3280537
		Rigidbody self = camTransform.GetComponent<Rigidbody>();

		Vector3 position = self.position; //Getting cam position
		Vector3 target = other.position; //Getting other position
		target += Vector3.up * VehicleManager.Instance.GetActiveVehicle().defaultCameraHeight; //Set higher for better look at
		Vector3 offset = position - target; //Difference from target to us

		//Get angle for us to be looking at target from offset
		//Camera looking at postion, and target position
		//Pitch and yaw
		wantedYaw = (Mathf.Atan2(offset.z, offset.x) * Mathf.Rad2Deg * -1) - 90;

		wantedPitch = Mathf.Atan2(offset.y, offset.magnitude) * Mathf.Rad2Deg;

		//Determine if we should look upside down??
		if(other.transform.up.y < -0.1f) 
			wantedUpsideDown = 180f;
		else
			wantedUpsideDown = 0f;

		//Wrap yaw around
		if(wantedYaw - lerpYaw > 180f)
			wantedYaw -= 360;
		if(wantedYaw - lerpYaw < -180f)
			wantedYaw += 360;

		//Lerp
		lerpYaw += (wantedYaw - lerpYaw) * LerpValue;
		lerpPitch += (wantedPitch - lerpPitch) * LerpValue;
		// lerpUpsideDown is a local set to 0 on every call, so this blend does not carry over
		// between frames.
		lerpUpsideDown += (wantedUpsideDown - lerpUpsideDown) * LerpValue * 0.1f;

		lerpYaw = wantedYaw;

		//Get final yaw with upside down
		float finalYaw = 0f;
		finalYaw += lerpUpsideDown;

		bool instantRotation = false;
		if(instantRotation)
			self.MoveRotation(Quaternion.Euler(new Vector3(wantedYaw, wantedPitch, finalYaw)));
		else {

			self.MoveRotation(Quaternion.Euler(new Vector3(lerpPitch, lerpYaw, finalYaw)));

		}

		if(instantRotation)
			transform.LookAt(rbTarget.transform);

	}

	bool returnCameraAfterReversing;
	float lerpYaw;
	float lerpPitch;

	//Calculate some solid bounds for extreme angles when flying...
	public void UpdateIngameCamX(Transform camTransform, Rigidbody rbTarget, Vector3 targetOffset, float LerpValue = 1f, bool DoLerp = true, bool alterPos = true, bool alterRot = true) {

		if(rbTarget == null) //Don't even bother...
			return;

		Vector3 velocity = Vector3.zero;

		//Find base position
		Vector3 targetPosition = rbTarget.position;
		float currentDeltaTime = Time.deltaTime;

		VehicleData Vehicle = VehicleManager.Instance.GetActiveVehicle();

		//CAMERA POSITION
		//Calculate how fast the vehicle is moving for velocity and the likes
		Rigidbody rb_cam = camTransform.GetComponent<Rigidbody>();

		//Calculate what velocity would be without a custom velocity
		if(!UseVelocityOverride)
			velocity = ((targetPosition + targetOffset) - LastPosition) / currentDeltaTime;
		else
			velocity = VelocityOverride / currentDeltaTime;

		//Check for some possible teleporation...safe-proof it
		if(HasBeenTeleported)
		{
			// Same teleport guard as UpdateIngameCam: skip until the target is within 50 m of the
			// shifted LastPosition.
			if(Vector3.Distance(targetPosition, LastPosition) >= 50f)
				return; //No np
			else
				HasBeenTeleported = false;
		}

		LastPosition = targetPosition + targetOffset;
		velocity.y = 0;

		//Calculate where camera's going
		if(velocity.magnitude > 1) {

				// Angle-0 and distance logic here mirror UpdateIngameCam, but the result is
				// applied through MovePosition/MoveRotation.
				LastVelocity = (DoLerp) ? Vector3.Lerp(LastVelocity, velocity, ((UseVelocityOverride) ? 25f : 5f) * currentDeltaTime) : velocity;

			LastTargetAngle = Mathf.Atan2(LastVelocity.x, LastVelocity.z) * Mathf.Rad2Deg;
		}

		//CAMERA TRANSFORM
		//Translate the angle into position, depending on the camera varible

		//Where the final camera position is going to be
		float wantedCameraY = targetPosition.y + targetOffset.y;

		//Do height X (Start lower at low speeds for smoothening...brings up the camera speed for 3rd person)
		float WantedHeightAdjustment = 0f;
		WantedHeightAdjustment = VehicleManager.Instance.GetActiveVehicle().defaultCameraHeight;
		if(CameraAngle == 2) //Default is just a little higher
			WantedHeightAdjustment *= 1.5f;

		if(CameraAngle == 3) //Default is just a little higher
			WantedHeightAdjustment *= 2f;

		//Add additional height as the car goes faster...
		WantedHeightAdjustment += Mathf.Clamp((VehicleManager.Instance.GetSpeed()) * VehicleManager.Instance.GetActiveVehicle().heightForSpeedMultiplier, 0f, VehicleManager.Instance.GetActiveVehicle().heightForSpeedMultiplierMax);

		//Manual control camera height changes
		WantedHeightAdjustment += ManualHeightChange;

		//Smoothen height movements
		if(CameraAngle == 0) {
			WantedHeightAdjustment = (DoLerp) ? Mathf.Lerp(LastWantedHeightAdjustment, WantedHeightAdjustment, currentDeltaTime * 4f) : WantedHeightAdjustment;
		}
		LastWantedHeightAdjustment = WantedHeightAdjustment;

		wantedCameraY += WantedHeightAdjustment;

		//Do dist	
		Quaternion rotation = rb_cam.rotation;

		Vector3 wantedCameraPos = targetPosition;

		//Set default camera distance from active vehicle
		float WantedDistance = VehicleManager.Instance.GetActiveVehicle().defaultCameraDistance;

		//Speed zoom out distance and adjust when decelerating
		decelerateLerp = Mathf.Lerp(decelerateLerp, (InputManager.Instance.GetAcceleration(InputManager.MovementType.Both) < 0f) ? 2f : 1f, currentDeltaTime);
		WantedDistance *= decelerateLerp;

		//Apply speed to distance
		WantedDistance *= 1f + Mathf.Clamp01(Mathf.Abs((VehicleManager.Instance.GetSpeed() / 100f) * 0.2f));

		//Manual control distance adjustments
		WantedDistance += ManualZoomChange;

		//Smoothen distance movements
		if(CameraAngle == 0)
			WantedDistance = Mathf.Lerp(LastFPDistance, WantedDistance, currentDeltaTime);
		LastFPDistance = WantedDistance;

		//Setting the position based on camera angle
		switch(CameraAngle) {

			case 0: { //First/fixed Person camera

					//Apply distance
					wantedCameraPos -= rotation * (Vector3.forward * WantedDistance);

					break;

				}

			case 1: { //Unused



					break;

				}

			case 2: { //Third person camera

					Transform cam2Point = Vehicle.Camera3rdPersonTransform.transform;

					//Apply distance
					wantedCameraPos += -cam2Point.right * 4.5f + -cam2Point.forward * 6.5f;

					break;

				}

			case 3: //Cinematic Chase camera
			case 4: { //Fixed camera with 9 speed height

					//Apply distance
					wantedCameraPos -= rotation * (Vector3.forward * 15f);

					break;

				}

		}

		//Set position to final height
		wantedCameraPos.y = wantedCameraY;

		//Do slope-from-velocity slope changes (pretty meh)
		wantedCameraPos.y += LookChangePercent * 3f;

		//Set lerped position :>
		rb_cam.MovePosition((DoLerp) ? Vector3.Lerp(rb_cam.position, wantedCameraPos, LerpValue * currentDeltaTime * 30f) : wantedCameraPos);

		//Smooth rotation towards target
		Quaternion targetRotation = Quaternion.LookRotation((targetPosition + targetOffset + (Vector3.up * ((CameraAngle == 2) ? 0.75f : 1.5f))) - rb_cam.position);

		Quaternion lookChangeMult = Quaternion.Euler(new Vector3(LookChangePercent * 10f, 0f, 0f));

		targetRotation *= lookChangeMult;

		//Transform based off of position
		rb_cam.MoveRotation((DoLerp) ? Quaternion.Lerp(camTransform.rotation, targetRotation, LerpValue * 8f) : targetRotation);

	}

	public void OriginalUpdateIngameCam(Transform self, Rigidbody target, Vector3 targetOffset, float LerpValue = 1f, bool DoLerp = true, bool isFixed = false) {

		if(target == null) //Don't even bother...
			return;

		Vector3 velocity = Vector3.zero;

		VehicleData Vehicle = VehicleManager.Instance.GetActiveVehicle();

		//CAMERA POSITION
		//Calculate what velocity would be without a custom velocity
		if(!UseVelocityOverride)
			velocity = ((target.position + targetOffset) - LastPosition) / Time.unscaledDeltaTime;
		else
			velocity = VelocityOverride / Time.unscaledDeltaTime;

		//Check for some possible teleporation...safe-proof it
		if(HasBeenTeleported)
		{
			if(Vector3.Distance(target.position, LastPosition) >= 50f)
				return; //No np
			else
				HasBeenTeleported = false;
		}

		LastPosition = target.position + targetOffset;
		velocity.y = 0;

		//Calculate where camera's going
		if(velocity.magnitude > 1) {

			LastVelocity = (DoLerp) ? Vector3.Lerp(LastVelocity, velocity, ((UseVelocityOverride) ? 25f : 5f) * Time.unscaledDeltaTime) : velocity;
			LastTargetAngle = Mathf.Atan2(LastVelocity.x, LastVelocity.z) * Mathf.Rad2Deg;

		}

		//CAMERA TRANSFORM

		//Where the final camera position is going to be
		float wantedCameraY = target.position.y + targetOffset.y;

		//Do height X (Start lower at low speeds for smoothening...brings up the camera speed for 3rd person)
		float WantedHeightAdjustment = 0f;
		switch(CameraAngle) {

			case 0: //FP

				// Height depends on the active vehicle id only for ids 0–3; other ids keep 0.
				switch(VehicleManager.Instance.ActiveVehicleId) { //Cars stance up higher

					case 0:
						WantedHeightAdjustment = 4.0f;
					break;

					case 1:
						WantedHeightAdjustment = 4.0f;
					break;

					case 2:
						WantedHeightAdjustment = 3.5f;
					break;

					case 3:
						WantedHeightAdjustment = 4.0f;
					break;

				}

			break;

			case 2: //Third Person
				WantedHeightAdjustment = 6.5f;
			break;

			case 3: //High Third Person
			case 4:
				WantedHeightAdjustment = 9f;
				break;

		}

		//Manual control camera height changes
		WantedHeightAdjustment += ManualHeightChange;

		// This change is overwritten below before anything reads it, unless angle 0 lerps from it
		// first.
		LastWantedHeightAdjustment += -0.1f;

		//Smoothen height movements
		if(CameraAngle == 0) {
			WantedHeightAdjustment = (DoLerp) ? Mathf.Lerp(LastWantedHeightAdjustment, WantedHeightAdjustment, Time.deltaTime * 4f) : WantedHeightAdjustment;
		}
		LastWantedHeightAdjustment = WantedHeightAdjustment;

		wantedCameraY += WantedHeightAdjustment;

		//Do yaw towards the movement direction, with manual angle changes while manual control is active
		float wantedCameraX = self.eulerAngles.y;
		// While the manual timer runs, the player's angle offset is added to the heading; once it
		// expires the offset is zeroed elsewhere and the camera swings back.
		wantedCameraX = (DoLerp) ? Mathf.LerpAngle(wantedCameraX, LastTargetAngle + ((ManualControlTimer > 0f) ? ManualAngleChange : 0f), 3f * Time.unscaledDeltaTime) : LastTargetAngle;

		Quaternion rotation = Quaternion.Euler(0f, wantedCameraX, 0f);

		//Calculate target camera position from distance
		Vector3 wantedCameraPos = target.position;

		//Set default camera distance from active vehicle
		float WantedDistance = VehicleManager.Instance.GetActiveVehicle().defaultCameraDistance;

		//Speed zoom out distance and adjust when decelerating
		decelerateLerp = Mathf.Lerp(decelerateLerp, (InputManager.Instance.GetAcceleration(InputManager.MovementType.Both) < 0f) ? 2f : 1f, Time.deltaTime);
		WantedDistance *= decelerateLerp;

		//Apply speed to distance
		WantedDistance *= 1f + Mathf.Clamp01(Mathf.Abs((VehicleManager.Instance.GetSpeed() / 100f) * 0.2f));

		//Manual control distance adjustments
		WantedDistance += ManualZoomChange;

		//Smoothen distance movements
		if(CameraAngle == 0)
			WantedDistance = Mathf.Lerp(LastFPDistance, WantedDistance, Time.deltaTime);
		LastFPDistance = WantedDistance;

		//Setting the position based on camera angle
		switch(CameraAngle) {

			case 0: { //First/fixed Person camera

					//Apply distance
					wantedCameraPos -= rotation * (Vector3.forward * WantedDistance);

					break;

				}

			case 1: { //1st person camera

					//Null

					break;

				}

			case 2: { //Third person camera

					Transform cam2Point = Vehicle.Camera3rdPersonTransform.transform;

					//Apply distance
					wantedCameraPos += -cam2Point.right * 4.5f + -cam2Point.forward * 6.5f;

					break;

				}

			case 3: //Cinematic chase camera
			case 4: { //Fixed camera with 9 speed height

					//Apply distance
					wantedCameraPos -= rotation * (Vector3.forward * 15f);

					break;

				}

		}

		//Set position to final height
		wantedCameraPos.y = wantedCameraY;

		//Do slope-from-velocity slope changes (pretty meh)
		wantedCameraPos.y += LookChangePercent * 3f;

		//Set lerped position
		self.position = (DoLerp) ? Vector3.Lerp(self.position, wantedCameraPos, LerpValue * Time.smoothDeltaTime * 30f) : wantedCameraPos;

		//Smooth rotation towards target
		Quaternion targetRotation = Quaternion.LookRotation(target.position + targetOffset + (Vector3.up * ((CameraAngle == 2) ? 0.75f : 1.5f)) - self.position);

		Quaternion lookChangeMult = Quaternion.Euler(new Vector3(LookChangePercent * 10f, 0f, 0f));

		targetRotation *= lookChangeMult;

		//Transform based off of position
		self.rotation = (DoLerp) ? Quaternion.Lerp(self.rotation, targetRotation, LerpValue) : targetRotation;

	}

	//Update camera position for the ingame driving movement
	public void UpdateIngameCam(Transform camTransform, Rigidbody rbTarget, Vector3 targetOffset, float LerpValue = 1f, bool DoLerp = true, bool isFixed = true) {

		if(rbTarget == null) //Don't even bother...
			return;

		Vector3 velocity = Vector3.zero;
		// The fixed path runs from FixedUpdate and must scale by fixedDeltaTime; the other path
		// scales by the frame delta.
		float currentDeltaTime = (isFixed) ? Time.fixedDeltaTime : Time.deltaTime;

		Rigidbody rb_cam = camTransform.GetComponent<Rigidbody>();

		Vector3 cameraPosition = rb_cam.position;
		Quaternion cameraRotation = rb_cam.rotation;
		Vector3 targetPosition = rbTarget.position;

		//Average the camera position over the last frames
		positions.Add(cameraPosition);
		// The position pushed above is included, so with a single entry the average equals the
		// current rigidbody position.
		cameraPosition = averagePosition;

		VehicleData Vehicle = VehicleManager.Instance.GetActiveVehicle();

		//Calculate what velocity would be without a custom velocity
		if(!UseVelocityOverride)
			velocity = ((targetPosition + targetOffset) - LastPosition) / currentDeltaTime;
		else
			velocity = VelocityOverride / currentDeltaTime;

		//Check for some possible teleporation...safe-proof it
		if(HasBeenTeleported)
		{
			if(Vector3.Distance(targetPosition, LastPosition) >= 50f)
				return; //No np
			else
				HasBeenTeleported = false;
		}

		// This must come after the teleport check; updating it earlier would wipe out the gap that
		// the check measures.
		LastPosition = targetPosition + targetOffset;
		// Only horizontal motion drives the heading, so climbing and falling do not swing the
		// camera.
		velocity.y = 0;

		//Calculate where camera's going
		if(velocity.magnitude > 1) {

			LastVelocity = (DoLerp) ? Vector3.Lerp(LastVelocity, velocity, ((UseVelocityOverride) ? 25f : 5f) * currentDeltaTime) : velocity;
			LastTargetAngle = Mathf.Atan2(LastVelocity.x, LastVelocity.z) * Mathf.Rad2Deg;

		}

		//Where the final camera position is going to be
		float wantedCameraY = targetPosition.y + targetOffset.y;

		float WantedHeightAdjustment = 0f;
		WantedHeightAdjustment = VehicleManager.Instance.GetActiveVehicle().defaultCameraHeight;
		if(CameraAngle == 2) //Default is just a little higher
			WantedHeightAdjustment *= 1.5f;

		if(CameraAngle == 3) //Default is just a little higher
			WantedHeightAdjustment *= 2f;

		//Add additional height as the car goes faster...
		WantedHeightAdjustment += Mathf.Clamp((VehicleManager.Instance.GetSpeed()) * VehicleManager.Instance.GetActiveVehicle().heightForSpeedMultiplier, 0f, VehicleManager.Instance.GetActiveVehicle().heightForSpeedMultiplierMax);

		//Manual control camera height changes, only while control is active
		if(ManualControlTimer > 0f)
			WantedHeightAdjustment += ManualHeightChange;

		//Smoothen height movements
		if(CameraAngle == 0) {
			// Only angle 0 smooths its height. SetCameraAngle seeds LastWantedHeightAdjustment so
			// this lerp starts from a chosen value instead of jumping.
			WantedHeightAdjustment = (DoLerp) ? Mathf.Lerp(LastWantedHeightAdjustment, WantedHeightAdjustment, currentDeltaTime * 4f) : WantedHeightAdjustment;
		}
		// This is stored for every angle so that switching to angle 0 smooths from the height last
		// used.
		LastWantedHeightAdjustment = WantedHeightAdjustment;

		wantedCameraY += WantedHeightAdjustment;

		Vector3 wantedCameraPos = targetPosition;

		//Set default camera distance from active vehicle
		float WantedDistance = VehicleManager.Instance.GetActiveVehicle().defaultCameraDistance;

		//Speed zoom out distance and adjust when decelerating
		decelerateLerp = Mathf.Lerp(decelerateLerp, (InputManager.Instance.GetAcceleration(InputManager.MovementType.Both) < 0f) ? 2f : 1f, currentDeltaTime);
		WantedDistance *= decelerateLerp;

		//Apply speed to distance
		WantedDistance *= 1f + Mathf.Clamp01(Mathf.Abs((VehicleManager.Instance.GetSpeed() / 100f) * 0.2f));

		//Manual control distance adjustments
		WantedDistance += ManualZoomChange;

		//Smoothen distance movements
		if(CameraAngle == 0)
			WantedDistance = Mathf.Lerp(LastFPDistance, WantedDistance, currentDeltaTime);
		LastFPDistance = WantedDistance;

		//Manual angle changes turn the camera around the target
		cameraRotation = rb_cam.rotation = Quaternion.Euler(0f, ManualAngleChange, 0f) * cameraRotation;
		ManualAngleChange = 0f;

		//Setting the position based on camera angle
		switch(CameraAngle) {

			case 0: { //First/fixed Person camera

					//Apply distance
					wantedCameraPos -= cameraRotation * (Vector3.forward * WantedDistance);

					break;

				}

			case 2: { //Third person camera

					Transform cam2Point = Vehicle.Camera3rdPersonTransform.transform;

					//Apply distance
					wantedCameraPos += -cam2Point.right * 4.5f + -cam2Point.forward * 6.5f;

					break;

				}

			case 3: //Cinematic chase camera
			case 4: { //Fixed camera with 9 speed height

					//Apply distance
					wantedCameraPos -= cameraRotation * (Vector3.forward * 15f);

					break;

				}

		}

		//Set position to final height
		wantedCameraPos.y = wantedCameraY;

		//Do slope-from-velocity slope changes (pretty meh)
		wantedCameraPos.y += LookChangePercent * 3f;

		if(isFixed) {

			// On the fixed path the rigidbody position is written directly and lerps at 12x the
			// step. The frame path lerps at 60x from the averaged position, which smooths out
			// jitter.
			rb_cam.position = (DoLerp) ? Vector3.Lerp(rb_cam.position, wantedCameraPos, LerpValue * currentDeltaTime * 12f) : wantedCameraPos;
			cameraPosition = rb_cam.position;

		} else {

			camTransform.position = (DoLerp) ? Vector3.Lerp(cameraPosition, wantedCameraPos, LerpValue * currentDeltaTime * 60f) : wantedCameraPos;
			cameraPosition = camTransform.position;

		}

		//Smooth rotation towards target
		Quaternion targetRotation = Quaternion.LookRotation((targetPosition + targetOffset + (Vector3.up * ((CameraAngle == 2) ? 0.75f : 1.5f))) - cameraPosition);

		Quaternion lookChangeMult = Quaternion.Euler(new Vector3(LookChangePercent * 10f, 0f, 0f));

		targetRotation *= lookChangeMult;

		if(isFixed)
			rb_cam.rotation = (DoLerp) ? Quaternion.Lerp(rb_cam.rotation, targetRotation, LerpValue * currentDeltaTime * 12f) : targetRotation;
		else
			camTransform.rotation = (DoLerp) ? Quaternion.Lerp(cameraRotation, targetRotation, LerpValue * currentDeltaTime * 28f) : targetRotation;

	}

	private void LateUpdate() {

		switch(CurrentCameraMode) {

			case CameraMode.IngameWalking:

				//Get position and rotation from the player
				MainCamera.transform.position = GameManager.Instance.Player.GetCameraPosition();
				MainCamera.transform.rotation = GameManager.Instance.Player.GetCameraRotation();

				break;

			case CameraMode.IngameDriving:

				switch(CameraAngle) {

					//FP, full sized
					case 1:

						MainCamera.transform.position = Vector3.Lerp(MainCamera.transform.position, VehicleManager.Instance.GetActiveVehicle().Camera1stPersonTransform.position, 8f * Time.deltaTime);
						MainCamera.transform.rotation = Quaternion.Lerp(MainCamera.transform.rotation, VehicleManager.Instance.GetActiveVehicle().Camera1stPersonTransform.rotation, 8f * Time.deltaTime);

						MainCamera.transform.position = Vector3.Lerp(MainCamera.transform.position, VehicleManager.Instance.GetActiveVehicle().Camera1stPersonTransform.position, 8f * Time.deltaTime);
						MainCamera.transform.rotation = Quaternion.Lerp(MainCamera.transform.rotation, VehicleManager.Instance.GetActiveVehicle().Camera1stPersonTransform.rotation, 8f * Time.deltaTime);

						break;

				}

			break;

		}

	}

	public void SetUnderwaterEffects(bool Active) {

		//Only update if the new state is different
		if(UnderwaterEffectActive != Active) {

			UnderwaterUIOverlay.SetActive(Active);

			UnderwaterEffectActive = Active;

		}

	}

	public void SeamlessTeleport(Vector3 Movement) {

		// Both the reference point and the camera shift by the same amount, so the next velocity
		// reading sees no jump. The flag makes the update loop wait until the target actually
		// arrives.
		LastPosition += Movement;
		MainCamera.transform.position += Movement;
		HasBeenTeleported = true;

	}

	public void SetFollowTarget(Rigidbody Target) {
		ActiveFollowTarget = Target;
	}

	float LastWantedHeightAdjustment;
	float LastFPDistance;

	public void SetCameraAngle(int AngleID, bool IsUserSet = false) {

		// This checks the current CameraAngle, not AngleID, which is unused. After NextCameraAngle
		// goes past 4, this wraps the angle back to 0.
		if(CameraAngle < 0 || CameraAngle >= 5)
			CameraAngle = 0;

		//Find if theres a connected trailer to this vehicle for smoothing purposes
		bool TrailerAttached = false;
		// An unbroken trailer seeds a much farther starting distance and height so the camera
		// eases out from there.
		if(VehicleManager.Instance.GetActiveVehicle().TrailerControl != null)
			TrailerAttached = !VehicleManager.Instance.GetActiveVehicle().TrailerControl.IsTrailerBroken; //Huge vehicles have a much farther distance...

		switch(CurrentCameraMode) {

			case CameraMode.IngameDriving:

				switch(CameraAngle) {

					case 0: //FP, full sized

						MainCamera.nearClipPlane = 0.1f;
						UpdateFOV(false);

						//Specific settings
						//Camera for FP are ~1.8, other cameras 0.8
						LastFPDistance = (TrailerAttached) ? 22f : 9f; //Smooth from
						LastWantedHeightAdjustment = (TrailerAttached) ? 11f : 5f; //Smooth from

						//Message
						if(IsUserSet)
							IngameMessageManager.Instance.ShowMessage("Full View Camera", 1f, 0.2f, true);
					break;

					case 1: //FP, half sized
						MainCamera.nearClipPlane = 0.01f;
						UpdateFOV(true);

						//Specific settings
						//Camera for FP are ~1.8, other cameras 0.8
						LastFPDistance = (TrailerAttached) ? 28f : 9.5f; //Smooth from
						LastWantedHeightAdjustment = 0f; //Smooth from

						//Message
						if(IsUserSet)
							IngameMessageManager.Instance.ShowMessage("1st Person Camera", 1f, 0.2f, true);
					break;

					case 2: //TP

						MainCamera.nearClipPlane = 0.1f;
						UpdateFOV(false);

						//Specific settings
						//Camera for FP are ~1.8, other cameras 0.8
						LastFPDistance = (TrailerAttached) ? 28f : 9.5f; //Smooth from
						LastWantedHeightAdjustment = 6.5f; //Smooth from

						//Message
						if(IsUserSet)
							IngameMessageManager.Instance.ShowMessage("Side View Camera", 1f, 0.2f, true);
					break;

					case 3: //High-TP
						MainCamera.nearClipPlane = 0.1f;
						UpdateFOV(false);

						//Specific settings
						//Camera for FP are ~1.8, other cameras 0.8
						LastFPDistance = (TrailerAttached) ? 28f : 9f; //Smooth from
						LastWantedHeightAdjustment = 9f; //Smooth from

						//Message
						if(IsUserSet)
							IngameMessageManager.Instance.ShowMessage("Far View Camera", 1f, 0.2f, true);
					break;

					case 4: //High fixed camera
						MainCamera.nearClipPlane = 0.1f;
						UpdateFOV(false);

						//Specific settings
						//Camera for FP are ~1.8, other cameras 0.8
						LastFPDistance = 0f; //Smooth from
						LastWantedHeightAdjustment = 9f; //Smooth from

						//Message
						if(IsUserSet)
							IngameMessageManager.Instance.ShowMessage("Cinematic Chase Camera", 1f, 0.2f, true);
					break;

				}

				break;

		}

		//Save preferences
		PlayerPrefs.SetInt("CameraAngle", CameraAngle);

	}

	public void NextCameraAngle() {

		HasCameraAngleBeenChangedThisSession = true;
		TimeSinceLastCameraAnalyticsLog = 0f;

		CameraAngle++;
		SetCameraAngle(CameraAngle, true);

	}

	public void ResetManualCameraMovement(bool UserControlled = false) {

		ManualControlTimer = 0f;
		ManualAngleChange = 0;

		if(UserControlled) {

			ManualZoomChange = 0;
			ManualHeightChange = 0;

		}

	}

	/// <summary>
	/// Weighted average of the last 40 camera positions, newest weighted highest. With 3 entries
	/// the weights are 3,2,1 (newest to oldest), so the result is (3*p2 + 2*p1 + 1*p0) / 6. Entries
	/// beyond 40 are dropped from the front first, so reading this property also trims the list.
	/// </summary>
	public Vector3 averagePosition {
		get {
			while (positions.Count > 40)
				positions.RemoveAt(0);

			float weight = positions.Count; 
			float weightSum = 0;

			Vector3 final = Vector3.zero;
			for (int i = positions.Count - 1; i >= 0; i--) {
				final += positions[i] * weight;
				weightSum += weight;
				weight--;
			}


			// An empty list gives weightSum 0, so this multiplies by infinity and the result is
			// not a usable position; UpdateIngameCam always adds one entry before reading it.
			return final * (1f / weightSum);
		}
	}

	/// <summary>
	/// Blends the last 40 rotations by repeated Slerp from identity, newest first, each with
	/// fraction weight/total. With 2 entries the fractions are 2/3 then 1/3. It trims the list the
	/// same way averagePosition does.
	/// </summary>
	public Quaternion averageRotation {
		get {
			while (rotations.Count > 40)
				rotations.RemoveAt(0);

			float weight = rotations.Count; 

			float weightSum = 0;
			Quaternion smoothSlerpFinal = Quaternion.identity;
			for (int i = rotations.Count - 1; i >= 0; i--) {
				weightSum += weight;
				weight--;
			}
			// The first loop only sums the weights (n + ... + 1 = n(n+1)/2); the second loop needs
			// that total before it starts blending.
			weight = rotations.Count;

			for (int i = rotations.Count - 1; i >= 0; i--) {
				float derived = weight / weightSum;
				smoothSlerpFinal = Quaternion.Slerp(smoothSlerpFinal, rotations[i], derived);

				weight--;
			}

			return smoothSlerpFinal;
		}
	}


}
