/*
 * Runs timed passenger jobs. On a timer it offers the player a ride from one FireGroupHandler's
 * pickup to another's drop-off. Update then steps an integer JobState through driving, parking,
 * fades and camera handoffs until the job passes or fails. PromptMission, AcceptMission,
 * DeclineMission, MissionFailed and MissionComplete each set JobState and flags that Update reads
 * on later frames, and all but AcceptMission call Cleanup, which resets the HUD, fire groups,
 * camera override, control freeze and stunt manager. A tip drawn on acceptance can be changed by
 * addTip and subtractTip only during the drop-off leg, is paid into the player's cash on
 * completion, and job totals go to save data.
 */
using System.Collections.Generic;
using UnityEngine;

public class FireMissionManager : MonoBehaviour {
    /// <summary>
    /// Indices into TutorialsTouch and TutorialsController; ShowTutorial uses the same index in
    /// whichever list matches the active input.
    /// </summary>
    public const int TUTORIAL_ACCEPT_MISSION_0 = 0;
    public const int TUTORIAL_GET_OUT_1 = 1;
    public const int TUTORIAL_TURN_ON_HOSE_2 = 2;
    public const int TUTORIAL_GET_BACK_IN_PASS_3 = 3;
    public const int TUTORIAL_GET_BACK_IN_FAIL_4 = 4;

    /// <summary>
    /// Values of JobState: 0 to 10 are the steps of one job in order, 20 and 21 mark a pass or fail
    /// that Update turns into 22 the next in-game frame, and -1 means idle, the only value at which
    /// Update counts toward the next offer.
    /// </summary>
    public const int STATE_PASSED_20 = 20;
    public const int STATE_FAILED_21 = 21;
    public const int STATE_FAILED_22 = 22;
    public const int STATE_PROMPT_0 = 0;
    public const int STATE_ACCEPTED_1 = 1;
    public const int JOBSTATE_DEFAULTSET_2 = 2;
    public const int STATE_GOTOMARKER_3 = 3;
    public const int STATE_PARK_ON_PICKUP = 4;
    public const int STATE_WAIT_PED_ENTER_5 = 5;
    public const int STATE_DELIVER_PED_6 = 6;
    public const int STATE_PARK_ON_DROPOFF_7 = 7;
    public const int STATE_FADE_BACK_IN_8 = 8;
    public const int STATE_PED_EXITING_9 = 9;
    public const int STATE_EXIT_MESSAGE_10 = 10;

    public static FireMissionManager Instance;

	/// <summary>
	/// A group's index in this list is the id kept in the mission and drop-off id fields, and any
	/// group can serve as pickup or drop-off.
	/// </summary>
	public List<FireGroupHandler> FireGroups = new List<FireGroupHandler>();



	public GameObject              MissionTimeContainer;
	public UILabel                 MissionTimeRemainingLabel;
	/// <summary>
	/// Its right anchor is moved in Update so the bar shrinks as mission time runs out.
	/// </summary>
	public UISprite                MissionTimeRemainingInner;

	public GameObject              MissionArrowContainer;
	public Transform               MissionArrowTransform;
	public UILabel                 MissionDistanceLabel;

	public GameObject              MissionBriefContainer;
	public UILabel                 MissionBriefLabel;
	public UISprite                MissionBriefIcon;

	public GameObject              MissionPromptContainer;
	public UILabel                 MissionPromptLabel;
	public UISprite                MissionPromptIcon;

    /// <summary>
    /// Lets the very first offer come after 10 s instead of the usual 45 s.
    /// </summary>
    private bool                   HasHadInitialMissionPrompt = false;


    private float                  AnalyticsGetOutTutorialTimer = 0.0f;
    private bool                   HasLoggedAnalyticsGetOut = false;

    /// <summary>
    /// Set back to 0 by MissionComplete; Update and MissionFailed compare it with 2 to decide
    /// whether the tutorial counts as done.
    /// </summary>
    private int                    MissionFailsInRow = 0;


    public GameObject              UICameraBorder;

    public StuntManager            stuntManager;

    [Header("Debug (Readonly)")]
    public Pedestrian              basePedestrian;
    public string                  pedName = "Defaultington";

    public FireGroupHandler        ActiveFireGroup;
    public FireGroupHandler        ActiveDropGroup;


    public List<GameObject>        TutorialsTouch      = new List<GameObject>();
    public List<GameObject>        TutorialsController = new List<GameObject>();

    /// <summary>
    /// -1 means no job yet. Played ids are set only on acceptance, prompted ids on every offer, and
    /// PromptMission's draw avoids repeating them.
    /// </summary>
    public int                     LastPlayedMissionId = -1;
    public int                     LastPromptedMissionId = -1;

    public int                     LastPlayedDropId    = -1;
    public int                     LastPromptedDropId  = -1;

	/// <summary>
	/// Current step of the job, one of the STATE_ constants or -1 when idle; Update holds the
	/// transitions.
	/// </summary>
	private int JobState =-1;

	public bool IsMissionPrompted { get; set; }
	public bool IsInMission { get; set; }

	/// <summary>
	/// Reset to 0 at pickup, so during the drop-off leg it counts only that leg against the new
	/// MissionTotalTime.
	/// </summary>
	public float TimeInMission { get; set; }
	public float MissionTotalTime { get; set; }
	public float TimeSinceLastMission { get; set; }
	public float TimeSinceLastMissionPrompt { get; set; }
	/// <summary>
	/// Makes the next offer wait 70 s instead of 45 s.
	/// </summary>
	public bool WasLastMissionDenied { get; set; }

	public int TotalJobsCompleted {
		get;
		set; }
	public int TotalJobsFailed {
		get;
		set; }

	public bool HasCompletedTutorial {
		get;
		set;
	}

	/// <summary>
	/// Time.time at which the current timed step (boarding, fade, passenger exit) began; Update
	/// compares Time.time against it.
	/// </summary>
	public float pedStartTime = 0.0f;

	/// <summary>
	/// Set by the X debug key; it stops timed offers, but PromptMission can still be called
	/// directly.
	/// </summary>
	public bool disabledMissions = false;


    void Awake()
    {
        // Keeps the first instance; a later one leaves Instance unchanged. The stunt manager stays
        // off until a job is accepted.
        Instance = Instance == null ? this : Instance;
        stuntManager.gameObject.SetActive(false);
    }

    void Start() {
        // Totals are restored from saved analytics so MissionFailed and MissionComplete keep
        // counting from the stored values.
        TotalJobsCompleted = SaveDataManager.Instance.PlayerAnalytics.TotalJobsCompleted;
        TotalJobsFailed = SaveDataManager.Instance.PlayerAnalytics.TotalJobsFailed;
    }

    public void playRandomSound() {
        // Range with integer bounds excludes the upper bound, so this picks 0 or 1, one of two
        // radio clips played at the vehicle.
        switch (UnityEngine.Random.Range(0,2)) {
        case 0:
            SoundManager.Instance.PlaySound(SoundManager.SoundList.Radio_OnScene1,
                VehicleManager.Instance.GetActiveVehicle().Container.transform.position,1.0f,1.0f,false);
            break;
        case 1:
            SoundManager.Instance.PlaySound(SoundManager.SoundList.Radio_OnScene2,
                VehicleManager.Instance.GetActiveVehicle().Container.transform.position,1.0f,1.0f,false);
            break;
        }
    }

    public void RandomizePedestrian() {
        if (basePedestrian != null) {
            // DestroyImmediate removes the previous passenger at once rather than at frame end, so
            // this manager keeps a single generated pedestrian.
            DestroyImmediate(basePedestrian.gameObject);
        }
        basePedestrian = PedGenerator.Instance.GeneratePedUncached().GetComponent<Pedestrian>();



        string[] testNames = {
            "Smith",
            "Simpson",
            "Lewinsky",
            "Scrooge",
            "Puddles",
            "Septim",
            "Drake",
            "Croft",
            "Freeman",
            "Vance",
            "Jensen",
            "Aran",
            "Gainsborough",
            "Lockhart",
            "Shepherd",
        };

        string[] femaleHonorifics = {
            "Mrs",
            "Miss",
            "Ms",
            "Dr",
        };
        string[] maleHonorifics = {
            "Mr",
            "Mr",
            "Mr",
            "Dr",
        };


        // Builds a name such as "Dr Croft". Female honorifics are equally likely; the male list
        // holds "Mr" three times, so "Mr" comes up 3 times in 4 and "Dr" once.
        pedName = testNames[UnityEngine.Random.Range(0,testNames.Length)];
        if (basePedestrian.isFemale) {
            pedName = femaleHonorifics[UnityEngine.Random.Range(0,femaleHonorifics.Length)] + " " + pedName;
        } else {
            pedName = maleHonorifics[UnityEngine.Random.Range(0,maleHonorifics.Length)] + " " + pedName;
        }
    }

    void OnDisable()
    {
        // A pending offer is declined when the component is disabled, so its prompt UI and group
        // state are not left behind.
        if (IsMissionPrompted)
        {
            DeclineMission();
        }
    }

    void Update()
    {



        // The pause check runs before the in-game check, so a pending offer is declined on pause
        // even outside gameplay.
        if (GameManager.Instance != null)
        {
            if (GameManager.Instance.IsPaused)
            {
                if ( IsMissionPrompted )
                {
                     DeclineMission();
                }
            }
        }

		// Nothing below runs outside gameplay, so the job clock and the offer timer stand still
		// there.
		if (!ScreenManager.Instance.IsIngame()) {
			return;
		}


        // A pass or a fail waits in state 22 until the player is in vehicle mode. Only then does
        // the tutorial count as done (unless two jobs failed in a row) and JobState return to -1,
        // which lets the prompt timer run again.
        if (JobState == STATE_PASSED_20) {
            HideTutorials();
            JobState = STATE_FAILED_22;
        } else if (JobState == STATE_FAILED_21) {
            JobState = STATE_FAILED_22;
        }
        if (JobState == STATE_FAILED_22 && GameManager.Instance.IsInVehicleMode) {
            HideTutorials();
            HasCompletedTutorial = MissionFailsInRow < 2;
            JobState = -1;
        }


        if (IsInMission)
        {
            // When the active group reports all fires extinguished the job completes at once;
            // running out of time fails it, but only before STATE_FADE_BACK_IN_8, so the final
            // drop-off sequence cannot fail on the clock.
            TimeInMission += Time.deltaTime;

            float TimeRemaining = MissionTotalTime - TimeInMission;

            bool CompleteThisFrame = false;

            if (ActiveFireGroup.IsAllFiresExtinguished())
            {
                MissionComplete();
                CompleteThisFrame = true;
            }

            if (TimeRemaining <= 0.0f && JobState < STATE_FADE_BACK_IN_8)
            {
                MissionFailed("Out of time!");
                CompleteThisFrame = true;
            }

            if (!CompleteThisFrame)
            {
                // Bar fill is the fraction left: 30 s into a 120 s job sets the right anchor to 1
                // - 0.25 = 0.75.
                MissionTimeRemainingInner.rightAnchor.Set(1.0f - (TimeInMission / MissionTotalTime), 0.0f);
                MissionTimeRemainingInner.ResetAndUpdateAnchors();

                MissionTimeRemainingLabel.text = FormatTime(TimeRemaining);

                float TargetDistance;
                float TargetSpeed;
                Vector3 ArrowAngle = Vector3.zero;
                // The angle goes straight into the z Euler angle, so the arrow turns in the screen
                // plane.
                TargetCalculations(out TargetDistance, out ArrowAngle.z, out TargetSpeed);
                MissionArrowTransform.localEulerAngles = ArrowAngle;
                // At 1000 m or more no decimal is shown, e.g. "1234m"; nearer, one decimal, e.g.
                // "12.3m".
                MissionDistanceLabel.text = (TargetDistance >= 1000.0f ? TargetDistance.ToString("F0") : TargetDistance.ToString("F1")) + "m";

                // Parking counts when the vehicle is within 1.6 m of the target and moving under
                // 0.5 units per second.
                bool isClose = TargetDistance < 1.6f;
                bool isStopped = TargetSpeed < 0.5f;

                if (!CompleteThisFrame)
                {
                    // The checks below run in order within one frame, so several steps can pass at
                    // once: accepting within 40 m of the pickup goes from 1 to 3 to 4 in the same
                    // frame.
                    if (JobState == STATE_ACCEPTED_1)
                    {
                        MissionBriefLabel.text = "Follow the [FFFFFF]arrow[-] to [FFAA11]" + ActiveFireGroup.MissionPrompt + "[-]";

                        HideTutorials();
						JobState = STATE_GOTOMARKER_3;
                    }

                    // 40 m is both the radius that switches to parking and the one that sends the
                    // player back to driving when left.
                    int maxresetDistance = 40;
                    if (JobState == STATE_GOTOMARKER_3 && TargetDistance < maxresetDistance)
                    {
                        playRandomSound();
                        MissionBriefLabel.text = "Park on the pickup marker!";
						HideTutorials();
                        JobState = STATE_PARK_ON_PICKUP;
                    }

                    int resetTimer = 8;

                    if (JobState == STATE_PARK_ON_PICKUP) {
                        // Within 5 m of the target, an idle passenger is set to emote and an ouch
                        // clip plays at them.
                        if (TargetDistance < 5 && ActiveFireGroup.pedestrianTransporter.currentState == PEDSTATE.IDLE) {
                            ActiveFireGroup.pedestrianTransporter.SetState(PEDSTATE.EMOTE);
                            PedSounds.Instance.PlayClip(ActiveFireGroup.pedestrianTransporter.sharedPedestrian.transform,SOUNDTYPE.OUCH,ActiveFireGroup.pedestrianTransporter.sharedPedestrian.isFemale);
                        }
                        // Leaving beyond 40 m returns to state 3 and sets the passenger back to
                        // idle.
                        if (TargetDistance > maxresetDistance) {
                            MissionBriefLabel.text = "Go back to the parking zone!";
                            playRandomSound();
                            HideTutorials();
                            JobState = STATE_GOTOMARKER_3;
                            ActiveFireGroup.pedestrianTransporter.SetState(PEDSTATE.IDLE);
                        }

                        // Once parked, controls freeze for 8 s, the screen fades, the camera
                        // follows the passenger transporter and the passenger walks to the
                        // vehicle.
                        if (isClose && isStopped) {
                            MissionBriefLabel.text = "Hang on!";
                            HideTutorials();
                            JobState = STATE_WAIT_PED_ENTER_5;
                            pedStartTime = Time.time;
                            ControllerStopTimer.SetStopTime(resetTimer);
                            SuperFuntimeFadeScript.Instance.startFadeIn(false);
                            CameraManager.overrideObject = FireGroups[LastPromptedMissionId].pedestrianTransporter.transform;
                            ActiveFireGroup.pedestrianTransporter.SetState(PEDSTATE.WALKING);
                        }
                    }

                    float fadeInSec = 2.8f;
                    // After 2.6 s of boarding (2.8 minus 0.2) the fade ends, controls and camera
                    // are released, and the drop-off leg starts.
                    if (JobState == STATE_WAIT_PED_ENTER_5 && Time.time > (pedStartTime + fadeInSec - 0.2f)) {
                        pedStartTime = 0;
                        SuperFuntimeFadeScript.Instance.startFadeOut();
                        ControllerStopTimer.SetStopTime(0f);
                        CameraManager.overrideObject = null;
                        JobState = STATE_DELIVER_PED_6;
                        PedSounds.Instance.PlayClip(ActiveFireGroup.pedestrianTransporter.sharedPedestrian.transform,SOUNDTYPE.LETSGO,ActiveFireGroup.pedestrianTransporter.sharedPedestrian.isFemale);
                        ActiveFireGroup.Driven();
                        MissionBriefLabel.text = "Get the passenger to [FFAA11]" + ActiveDropGroup.MissionPrompt + "[-]";


                        ActiveDropGroup.BecomeDropPoint();
                        // JobState is already 6, so TargetCalculations now measures to the drop
                        // group. The new time is 30 to 120 s by distance plus 10 s, and Lerp
                        // clamps: 1000 m gives 75 + 10 = 85 s, and 3000 m gives 130 s.
                        TargetCalculations(out TargetDistance, out ArrowAngle.z, out TargetSpeed);
                        MissionTotalTime = Mathf.Lerp(30.0f, 120.0f, TargetDistance / 2000.0f) + 10.0f;
                        TimeRemaining = MissionTotalTime - TimeInMission;
                        // The job clock restarts so the new total counts from pickup.
                        TimeInMission = 0.0f;
                        CameraManager.Instance.ResetManualCameraMovement(true);
                    }

                    if (JobState == STATE_DELIVER_PED_6 && TargetDistance < maxresetDistance) {
                        MissionBriefLabel.text = "Park on the marker";
                        JobState = STATE_PARK_ON_DROPOFF_7;
                    }

                    // Same parking rules as the pickup: beyond 40 m goes back to state 6, and
                    // parking within 1.6 m while nearly still starts the 8 s freeze and the exit
                    // fade.
                    if (JobState == STATE_PARK_ON_DROPOFF_7) {
                        if (TargetDistance > maxresetDistance) {
                            MissionBriefLabel.text = "Go back to the marker!";
                            JobState = STATE_DELIVER_PED_6;
                        }

                        if (isClose && isStopped) {
                            MissionBriefLabel.text = "Hang on...";
                            JobState = STATE_FADE_BACK_IN_8;
                            pedStartTime = Time.time;
                            ControllerStopTimer.SetStopTime(resetTimer);
                            SuperFuntimeFadeScript.Instance.startFadeIn(true);
                            MissionBriefLabel.text = "Great job!";
                        }
                    }

                    float fadeOutSec = 1.2f;
                    // 1.2 s into the fade, the passenger transporter is shown 2 units to the
                    // vehicle's right and walks away, and the camera follows it for 2.6 s.
                    if (JobState == STATE_FADE_BACK_IN_8 && Time.time > (pedStartTime + fadeOutSec)) {
                        pedStartTime = Time.time;
                        ControllerStopTimer.SetStopTime(2.6f);
                        SuperFuntimeFadeScript.Instance.startFadeOut();
                        CameraManager.overrideObject = FireGroups[LastPromptedMissionId].pedestrianTransporter.transform;
                        FireGroups[LastPromptedMissionId].pedestrianTransporter.gameObject.SetActive(true);
                        FireGroups[LastPromptedMissionId].pedestrianTransporter.transform.position = VehicleManager.Instance.GetActiveVehicle().Container.transform.position +VehicleManager.Instance.GetActiveVehicle().Container.transform.right*2.0f;
                        ActiveFireGroup.pedestrianTransporter.SetState(PEDSTATE.WALKINGAWAY);
                        PedSounds.Instance.PlayClip(ActiveFireGroup.pedestrianTransporter.sharedPedestrian.transform,SOUNDTYPE.THANKS,ActiveFireGroup.pedestrianTransporter.sharedPedestrian.isFemale);

                        JobState = STATE_PED_EXITING_9;
                        MissionBriefLabel.text = "Great job!";
                    }

                    // When those 2.6 s pass, controls and camera are released and the job
                    // completes, paying the tip.
                    if (JobState == STATE_PED_EXITING_9 && Time.time > (pedStartTime + 2.6f)) {
                        pedStartTime = Time.time;
                        ControllerStopTimer.SetStopTime(0f);
                        CameraManager.overrideObject = null;
                        MissionBriefLabel.text = string.Empty;
                        CameraManager.Instance.ResetManualCameraMovement(true);
                        MissionComplete();
                    }
                }
            }
        }
		else if (JobState < 0) {
            // The offer timer runs only while idle, so it stands still during a pending offer and
            // during the pass or fail wait.
            TimeSinceLastMission += Time.deltaTime; 

		    if ( !IsMissionPrompted && !disabledMissions)
		    {
				TimeSinceLastMissionPrompt += Time.deltaTime;

                // An offer needs 5 s since the last unpause, plus either 45 s since the last offer
                // (70 s after a decline) or, for the first offer only, 10 s.
                if (GameManager.Instance.TimeSincePaused >= 5.0f && (TimeSinceLastMissionPrompt >= (WasLastMissionDenied ? 70.0f : 45.0f) || (!HasHadInitialMissionPrompt && TimeSinceLastMissionPrompt >= 10.0f) )) {
                    PromptMission();
                    HasHadInitialMissionPrompt = true;
                }
            }
        }

        if (Application.platform == RuntimePlatform.WindowsPlayer) {
            if (Input.GetKeyDown(KeyCode.X)) {
                Debug.Log("mission spam disabled");
                disabledMissions = true;
                if (IsMissionPrompted) {
                    DeclineMission();
                }
            }
            if (Input.GetKeyDown(KeyCode.Y)) {
                PromptMission();
            }
            if (Input.GetKeyDown(KeyCode.U)) {
                VehicleManager.Instance.GetActiveVehicle().Container.transform.position = FireGroups[LastPromptedMissionId].pickupSpot.transform.position;
            }
            if (Input.GetKeyDown(KeyCode.I)) {
                VehicleManager.Instance.GetActiveVehicle().Container.transform.position = FireGroups[LastPromptedDropId].pickupSpot.transform.position;
            }
            if (Input.GetKeyDown(KeyCode.O)) {
                MissionFailed("Test Condition",false);
            }
        }
    }


    public void ShowTutorial(int Id) {
        // The same index is shown from the controller list or the touch list, depending on the
        // active input.
        if (InputManager.Instance.IsControllerActive) {
            TutorialsController[Id].SetActive(true);
        } else {
            TutorialsTouch[Id].SetActive(true);
        }
    }
    public void HideTutorials() {
        // Hides every tutorial in both lists, whatever the input.
        foreach (GameObject t in TutorialsTouch) {
            t.SetActive(false);
        }
        foreach (GameObject t in TutorialsController) {
            t.SetActive(false);
        }
    }

	/// <summary>
	/// Shared by Update and AcceptMission. It needs ActiveFireGroup set, and from
	/// STATE_DELIVER_PED_6 on it also needs ActiveDropGroup.
	/// </summary>
	private void TargetCalculations(out float TargetDistance, out float TargetDirection, out float TargetSpeed)
	{
		VehicleData Vehicle = VehicleManager.Instance.GetActiveVehicle();

		Vector3 VehiclePosition = Vehicle.Container.transform.position;
		// The pickup target is the group's MedianPosition; the drop-off target is the drop group's
		// transform position.
		Vector3 TargetPosition = ActiveFireGroup.MedianPosition;
		if (JobState >= STATE_DELIVER_PED_6) {
			TargetPosition = ActiveDropGroup.transform.position;
		}
		Vector2 DeltaTarget = new Vector2(TargetPosition.x, TargetPosition.z) - new Vector2(VehiclePosition.x, VehiclePosition.z);
		// Bearing on the ground plane in degrees, turned by the camera yaw so the arrow points
		// relative to the view: a target along +x with camera yaw 90 gives 0 degrees.
		TargetDirection = Mathf.Atan2(DeltaTarget.y, DeltaTarget.x) * Mathf.Rad2Deg + (CameraManager.Instance.MainCamera.transform.localEulerAngles.y - 90.0f);
		// Distance is full 3D, so height differences count toward the 1.6 m and 40 m thresholds.
		TargetDistance = Vector3.Distance(VehiclePosition, TargetPosition);

		// Speed is the rigidbody's velocity magnitude in world units per second.
		TargetSpeed = VehicleManager.Instance.GetActiveVehicle().SelfRigidbody.velocity.magnitude;
	}

    public void TempHidePrompt() {
    }

    public string highlight(string inString) {
        // Wraps text in the label color tag used by the prompt and brief texts.
        return "[FFAA11]"+inString+"[-]";
    }

	public void PromptMission()
    {
        Debug.Log("--FireMissionManager.PromptMission");
        // Cleanup first ends any running job and clears every group before a new offer is drawn.
        Cleanup();

		IsMissionPrompted = true;

        // Previous offered id, kept so that with three or more groups the same pickup is not
        // offered twice in a row.
        int lastMission = LastPromptedMissionId;

        // With three or more groups the new pick must differ from both the last played and the last
        // prompted mission; with exactly two, only from the last played one.
        if (FireGroups.Count == 1) {
            // A single group serves as both pickup and drop-off.
            LastPromptedMissionId = 0;
        } else {
            // Both ids start at -1, so the loop always runs on the first offer. With three groups,
            // last played 1 and last offered 2, only 0 ends the loop.
            while (LastPlayedMissionId == LastPromptedMissionId || (LastPromptedMissionId == lastMission && FireGroups.Count > 2)) {
                LastPromptedMissionId = UnityEngine.Random.Range(0,FireGroups.Count);
            }
        }

        int safetyIter = 0;
        int lastDrop = LastPromptedDropId;
        if (FireGroups.Count == 1) {
            LastPromptedDropId = 0;
        } else {
            // The drop-off must differ from the pickup, from the last drop-offs (with two groups, only
            // the last played one), and lie at least 5 m from the pickup. The search stops after 200
            // tries, and in the editor Debug.Break pauses play.
            while (LastPlayedDropId == LastPromptedDropId || (LastPromptedDropId == lastDrop && FireGroups.Count > 2) || LastPromptedDropId == LastPromptedMissionId ||
                  (LastPromptedDropId != -1 && Vector3.Distance(FireGroups[LastPromptedMissionId].MedianPosition,FireGroups[LastPromptedDropId].MedianPosition) < 5.0f)) {
                LastPromptedDropId = UnityEngine.Random.Range(0,FireGroups.Count);
                safetyIter++;
                if (safetyIter > 200) {
                    break;
                }
            }
        }
        // If the 200-try limit was hit, the last drawn id stays as the drop-off.
        if (safetyIter > 200) {
            Debug.Break();
        }


        // The passenger is regenerated before pedName goes into the prompt text, and every group
        // is cleaned before only the chosen pickup is prompted.
        MissionPromptContainer.SetActive(true);
        RandomizePedestrian();
        foreach (FireGroupHandler fireG in FireGroups) {
            fireG.cleanup();
        }
        FireGroups[LastPromptedMissionId].Prompt();
        UICameraBorder.gameObject.SetActive(true);

        MissionPromptLabel.text = "Take " + highlight(pedName) + " from " + highlight(FireGroups[LastPromptedMissionId].MissionPrompt) + " to " + highlight(FireGroups[LastPromptedDropId].MissionPrompt) + "?";

        GoogleAnalytics.Instance.LogEvent("Job Prompted", "Job ID: " + LastPromptedMissionId,string.Empty,0);

        if (!HasCompletedTutorial) {
            ShowTutorial(TUTORIAL_ACCEPT_MISSION_0);
        }
        // One of four prompt clips, since Range(0,4) yields 0 to 3.
        int rand = UnityEngine.Random.Range(0,4);
        // 0 is not below 0, so the offer timer stops until the offer is accepted or declined.
        JobState = STATE_PROMPT_0;
        switch (rand) {
        case 0:
            SoundManager.Instance.PlaySound(SoundManager.SoundList.Radio_PromptJob1,
                VehicleManager.Instance.GetActiveVehicle().Container.transform.position,1.0f,1.0f,false);
            break;
        case 1:
            SoundManager.Instance.PlaySound(SoundManager.SoundList.Radio_PromptJob2,
                VehicleManager.Instance.GetActiveVehicle().Container.transform.position,1.0f,1.0f,false);
            break;
        case 2:
            SoundManager.Instance.PlaySound(SoundManager.SoundList.Radio_PromptJob3,
                VehicleManager.Instance.GetActiveVehicle().Container.transform.position,1.0f,1.0f,false);
            break;
        case 3:
            SoundManager.Instance.PlaySound(SoundManager.SoundList.Radio_PromptJob4,
                VehicleManager.Instance.GetActiveVehicle().Container.transform.position,1.0f,1.0f,false);
            break;
        }

        // The job HUD stays hidden while only the offer is shown.
        SetMissionUIActive(false);
    }
    public void Repeater() {
        FireGroups[LastPromptedMissionId].Prompt();
    }
    public void ReRepeater() {
        // Hides only the camera border, leaving the offer itself open.
        UICameraBorder.gameObject.SetActive(false);
    }

    /// <summary>
    /// Tip drawn at acceptance; currentTipValue is the running amount paid on completion.
    /// </summary>
    public float           startTipValue = 0.0f;
    public float          _currentTipValue = 0.0f;
    public float           currentTipValue {
                                get {
                                    return _currentTipValue;
                                }
                                // Every assignment, including += and -=, refreshes the tip label.
                                set {
                                    _currentTipValue = value;
                                    TipUpdate.setLabelValue(formattedTip);
                                }
                           }
    public string          formattedTip {
                                get {
                                    // "C2" uses the current culture's currency format with two
                                    // decimals; a tip of exactly 0 is shown in red.
                                    string TipString = _currentTipValue.ToString("C2");
                                    if (_currentTipValue == 0.0f) {
                                        TipString = "[FF4444]"+TipString+"[-]";
                                    }
                                    return TipString;
                                }
                           }
    /// <summary>
    /// AcceptMission draws the starting tip between these bounds, 25 to 40 with the defaults.
    /// </summary>
    public float           maxTipValue = 40.0f;
    public float           minTipValue = 25.0f;

    public bool            canDoTips() {
                                // Tips change only while the passenger is aboard, heading to or
                                // parking at the drop-off.
                                if (JobState == STATE_DELIVER_PED_6 || JobState == STATE_PARK_ON_DROPOFF_7) {
                                    return true;
                                } else {
                                    return false;
                                }
                           }

    public void            addTip(float inValue) {
                               if (canDoTips()) {
                                   // No upper cap is applied.
                                   currentTipValue += inValue;
                               }
                           }
    public void            subtractTip(float inValue) {
                               if (canDoTips()) {
                                   // Clamped at zero: 3 minus 5 leaves 0, not -2.
                                   if (_currentTipValue - inValue < 0.0f) {
                                       currentTipValue = 0.0f;
                                   } else {
                                       currentTipValue -= inValue;
                                   }
                               }
                           }

    public void            AcceptMission()
    {
        // Stops any pending Invoke calls on this component before the job begins.
        CancelInvoke();

        GameManager.Instance.tipContainer.SetActive(true);

        TipUpdate.setAdditionLabel(string.Empty);
        TipUpdate.setAdditionValue(string.Empty);

        // The tip HUD starts with this random value and blank addition text.
        startTipValue = UnityEngine.Random.Range(minTipValue,maxTipValue);
        currentTipValue = startTipValue;

        MissionPromptContainer.SetActive(false);
    	IsMissionPrompted = false;
    	WasLastMissionDenied = false;
    	IsInMission = true;
    	TimeSinceLastMissionPrompt = 0.0f;
    	TimeInMission = 0.0f;

        HideTutorials();

        // The offered ids become the active groups. The drop group is cleaned so it shows nothing
        // until the pickup makes it a drop point.
        ActiveFireGroup = FireGroups[LastPromptedMissionId];
        ActiveDropGroup = FireGroups[LastPromptedDropId];

        UICameraBorder.gameObject.SetActive(false);

        ActiveFireGroup.Accept();
        ActiveDropGroup.cleanup();

        stuntManager.gameObject.SetActive(true);

        GoogleAnalytics.Instance.LogEvent("Job Accepted", "Job ID: " + LastPromptedMissionId,string.Empty,0);

        int rand = UnityEngine.Random.Range(0,2);
        // Recording these makes the next PromptMission pick other groups.
        LastPlayedMissionId = LastPromptedMissionId;
        LastPlayedDropId = LastPromptedDropId;
        // Set before TargetCalculations below, so the arrow and timer use the pickup target;
        // ActiveFireGroup must also already be set.
        JobState = STATE_ACCEPTED_1;
        switch (rand) {
        case 0:
            SoundManager.Instance.PlaySound(SoundManager.SoundList.Radio_AcceptJob1,
                VehicleManager.Instance.GetActiveVehicle().Container.transform.position,1.0f,1.0f,false);
            break;
        case 1:
            SoundManager.Instance.PlaySound(SoundManager.SoundList.Radio_AcceptJob2,
                VehicleManager.Instance.GetActiveVehicle().Container.transform.position,1.0f,1.0f,false);
            break;
        }




		float TargetDistance;
		float TargetSpeed;

		Vector3 ArrowAngle = Vector3.zero;
		TargetCalculations(out TargetDistance, out ArrowAngle.z, out TargetSpeed);
		MissionArrowTransform.localEulerAngles = ArrowAngle;

		MissionDistanceLabel.text = (TargetDistance >= 1000.0f ? TargetDistance.ToString("F0") : TargetDistance.ToString("F1")) + "m";



		// Time allowed scales with straight-line distance to the pickup: 500 m gives
		// Lerp(30,120,0.25) = 52.5 + 10 = 62.5 s, and 2000 m or more gives 130 s.
		MissionTotalTime = Mathf.Lerp(30.0f, 120.0f, TargetDistance / 2000.0f) + 10.0f;

        TipUpdate.setAdditionLabel("Drive Safely");
        TipUpdate.setAdditionValue(string.Empty);



        SetMissionUIActive(true);
    }

    public void            DeclineMission()
    {
        //call after scene change so it's null
        if (MissionPromptContainer != null) {
            MissionPromptContainer.SetActive(false);
        }

        IsMissionPrompted = false;
        // Makes the next offer wait 70 s.
        WasLastMissionDenied = true;

        HideTutorials();

        GoogleAnalytics.Instance.LogEvent("Job Declined", "Job ID: " + LastPromptedMissionId,string.Empty,0);

        // Back to idle, so the offer timer counts again from 0.
        JobState = -1;

        IsInMission = false;
		TimeSinceLastMissionPrompt = 0.0f;

		SetMissionUIActive(false);
		// Uses the offered id, since declining an offer never sets the active groups.
		FireGroups[LastPromptedMissionId].Decline();

        UICameraBorder.gameObject.SetActive(false);



        Cleanup();
    }

    public void            MissionFailed(string Reason, bool Silent = false)
    {
        Debug.Log("--FireMissionManager.MissionFailed" + Reason + " " + Silent);

        if (!Silent) {
            // Silent skips only the on-screen message; counting, analytics and saving still
            // happen.
            IngameMessageManager.Instance.ShowMessage("Job Failed!\n" + Reason, 5.0f, 1.0f, false);
        }

        MissionFailsInRow++;
        // After two fails in a row the tutorials are turned back on. Completing a job resets the
        // count.
        if (MissionFailsInRow >= 2) {
            GoogleAnalytics.Instance.LogEvent("Mission Fails In Row", MissionFailsInRow + " Fails in a row",string.Empty,0);
            HasCompletedTutorial = false;
        }

        GoogleAnalytics.Instance.LogEvent("Job Failed", "Job ID: " + LastPromptedMissionId,Reason,0);

        TotalJobsFailed += 1;
        // The new total is written to save data and saved at once.
        SaveDataManager.Instance.PlayerAnalytics.TotalJobsFailed = TotalJobsFailed;
        SaveDataManager.Instance.SaveSingle(SaveDataManager.SaveDataTypes.SavedData_Analytics);

        // Update turns 21 into 22 and waits for vehicle mode before returning to idle.
        JobState = STATE_FAILED_21;

        // ActiveFireGroup is null until the first acceptance, so the fail clip needs an active
        // group with a passenger.
        if (ActiveFireGroup != null && ActiveFireGroup.pedestrianTransporter.sharedPedestrian != null) {
            PedSounds.Instance.PlayClip(ActiveFireGroup.pedestrianTransporter.sharedPedestrian.transform,SOUNDTYPE.FAIL,ActiveFireGroup.pedestrianTransporter.sharedPedestrian.isFemale);
        }
        Cleanup();
    }

    public void            MissionComplete()
    {
        // Pays whatever tip remains after changes during the drop-off leg.
        IngameMessageManager.Instance.ShowMessage("Job Done!\n You earned [ffaa11]" + formattedTip + "![-]", 5.0f, 1.0f, false);

        CashManager.playerCash += currentTipValue;
        // Success resets the fail streak.
        MissionFailsInRow = 0;


        GoogleAnalytics.Instance.LogEvent("Job Complete", "Job ID: " + LastPromptedMissionId,string.Empty,0);

        TotalJobsCompleted += 1;
        SaveDataManager.Instance.PlayerAnalytics.TotalJobsCompleted = TotalJobsCompleted;

        SaveDataManager.Instance.SaveSingle(SaveDataManager.SaveDataTypes.SavedData_Analytics);

        // On the next in-game frame Update hides the tutorials and moves 20 to 22.
        JobState = STATE_PASSED_20;

        Cleanup();
    }

    /// <summary>
    /// Editor context-menu action: rebuilds FireGroups from the direct children of the object named
    /// "Fires" that carry a FireGroupHandler, in hierarchy order, which fixes the group ids.
    /// </summary>
    [ContextMenu ("AutoFill")]
    public void            AutoFill()
    {
        GameObject FindObject = GameObject.Find("Fires");
    	FireGroups.Clear();
        foreach (Transform Child in FindObject.transform)
        {
			FireGroupHandler FireGroup = Child.gameObject.GetComponent<FireGroupHandler>();
			if (FireGroup != null)
			{
				FireGroups.Add(FireGroup);
			}
        }
    }

    /// <summary>
    /// Shared reset for offer, decline, fail and completion; it leaves JobState to the caller.
    /// </summary>
    public void            Cleanup()
    {
        IsInMission = false;
    	SetMissionUIActive(false);
    	CancelInvoke();
        for (int i = 0; i < FireGroups.Count; ++i) {
            FireGroups[i].cleanup();
        }
        // Releases the camera and the control freeze in case a job ends mid-sequence.
        CameraManager.overrideObject = null;
        ControllerStopTimer.SetStopTime(0f);
        GameManager.Instance.tipContainer.SetActive(false);
        HideTutorials();
        TipUpdate.clear();
        UICameraBorder.gameObject.SetActive(false);
        stuntManager.Clear();
        stuntManager.gameObject.SetActive(false);
    }

	/// <summary>
	/// The timer, arrow and brief containers are always shown or hidden together.
	/// </summary>
	private void SetMissionUIActive(bool WantActive)
	{
		MissionTimeContainer.SetActive(WantActive);

		MissionArrowContainer.SetActive(WantActive);
		MissionBriefContainer.SetActive(WantActive);
	}

	private string FormatTime(float InTime)
	{
		// Floors minutes and seconds and pads each to two digits: 125.7 s gives "02:05". Minutes
		// are not capped, so 6000 s gives "100:00".
		string MinuteString = Mathf.FloorToInt(InTime / 60.0f).ToString();
		string SecondString = Mathf.FloorToInt(InTime % 60.0f).ToString();

		while (MinuteString.Length < 2) { MinuteString = "0" + MinuteString; }
		while (SecondString.Length < 2) { SecondString = "0" + SecondString; }

		return MinuteString + ":" + SecondString;
	}

}
