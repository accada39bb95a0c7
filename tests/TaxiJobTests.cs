using System;
using UnityEngine;
using Xunit;

/// <summary>The taxi job, tips on the way, cash and tip display.</summary>
public class TaxiJobTests : GameTest
{
	FireMissionManager M { get { return Game.Missions; } }
	VehicleData Taxi { get { return Game.Vehicles.GetActiveVehicle(); } }
	bool Prompted { get { return M.MissionPromptContainer.activeSelf; } }
	string Text(string Name) { return Game.Label(Name).text; }

	// Frames until the condition holds; the seconds it took.
	static float Until(Func<bool> Condition, float Max)
	{
		float Time = 0f;
		while (!Condition() && Time < Max) { Frames(1); Time += EngineHost.FrameTime; }
		Assert.True(Condition(), "nothing within " + Max + " s");
		return Time;
	}

	static void Press(KeyCode Key)
	{
		Input.SetKey(Key, true);
		Frames(1);
		Input.SetKey(Key, false);
		Frames(1);
	}

	// Moves the taxi and its trailer together, at rest, then runs a frame.
	void MoveTaxi(Vector3 To)
	{
		Vector3 By = To - Taxi.Container.transform.position;
		Taxi.Container.transform.position += By;
		Taxi.TrailerContainer.transform.position += By;
		Taxi.SelfRigidbody.velocity = Taxi.TrailerControl.GetComponent<Rigidbody>().velocity = Vector3.zero;
		Frames(1);
	}

	// In game until the first prompt; the seconds from the in-game screen to the prompt.
	float FirstPrompt(bool Keyboard = false)
	{
		Game.Game.EnterGame();
		Until(() => Game.Screens.IsIngame(), 5f);
		Click("ControlButtons");
		// A key (the handbrake) turns on the keyboard's prompts.
		if (Keyboard) Press(KeyCode.Q);
		return Until(() => Prompted, 15f) + EngineHost.FrameTime;
	}

	// Accepts and parks on the pickup; returns when the passenger is aboard.
	void PickUp()
	{
		Click("Accept");
		MoveTaxi(M.ActiveFireGroup.pickupSpot.transform.position);
		Seconds(2.7f);
	}

	[Fact]
	public void JobPaysTheTipAndSavesTheCompletedJob()
	{
		Assert.InRange(FirstPrompt(), 9.9f, 10.2f);
		Assert.Matches(@"^Take \[FFAA11\](Mr|Mrs|Miss|Ms|Dr) [A-Z]\w+\[-\] from \[FFAA11\][A-Z][\w ]+\[-\] to \[FFAA11\][A-Z][\w ]+\[-\]\?$", Text("MissionPromptText"));
		Assert.True(Game.Label("TutorialTouch0").gameObject.activeSelf);

		Click("Accept");
		Assert.False(Prompted);
		Vector3 Pickup = M.ActiveFireGroup.pickupSpot.transform.position;
		Assert.Equal("Follow the [FFFFFF]arrow[-] to [FFAA11]" + M.ActiveFireGroup.MissionPrompt + "[-]", Text("MissionBriefText"));
		Assert.Equal(Vector3.Distance(Taxi.Container.transform.position, Pickup).ToString("F1") + "m", Text("MissionDistance"));
		Assert.Matches("^00:4[0-8]$", Text("MissionTimeLeft"));
		// The pickup is straight up the street: the arrow turns with the camera.
		Assert.True(M.MissionArrowContainer.activeSelf);
		Assert.InRange(Mathf.DeltaAngle(Game.Cameras.MainCamera.transform.localEulerAngles.y, M.MissionArrowTransform.localEulerAngles.z), -0.5f, 0.5f);
		Assert.Equal("Drive Safely", Text("TipReason"));
		float Tip = M.currentTipValue;
		Assert.InRange(Tip, 25f, 40f);
		Assert.Equal(Tip.ToString("C2"), Text("TipValue"));
		// The tip popup fades over 2.6 s.
		Assert.InRange(Game.Label("TipReason").alpha, 0.98f, 1f);
		Seconds(1.3f);
		Assert.InRange(Game.Label("TipReason").alpha, 0.47f, 0.51f);

		// Near the pickup: park; too far again: go back.
		MoveTaxi(Pickup - new Vector3(0, 0, 20));
		Frames(1);
		Assert.Equal("Park on the pickup marker!", Text("MissionBriefText"));
		Assert.Equal("20.0m", Text("MissionDistance"));
		MoveTaxi(Pickup - new Vector3(0, 0, 50));
		Assert.Equal("Go back to the parking zone!", Text("MissionBriefText"));

		// Parked: the screen fades, the passenger walks to the held taxi.
		MoveTaxi(Pickup);
		Frames(1);
		Assert.Equal("Hang on!", Text("MissionBriefText"));
		GameObject Fade = Game.Button("FadeSprite");
		Assert.True(Fade.activeSelf);
		PedestrianTransporter Passenger = M.ActiveFireGroup.pedestrianTransporter;
		Assert.Equal(PEDSTATE.WALKING, Passenger.currentState);
		Vector3 Start = Passenger.transform.position;
		Input.SetKey(KeyCode.W, true);
		Seconds(1.3f);
		Assert.InRange(Fade.GetComponent<UISprite>().alpha, 0.45f, 0.55f);
		Assert.True(ControllerStopTimer.DoStopController);
		Assert.InRange(Vector3.Distance(Taxi.Container.transform.position, Pickup), 0f, 0.01f);
		Assert.InRange(Vector3.Distance(Passenger.transform.position, Start), 1.4f, 1.7f);
		Input.SetKey(KeyCode.W, false);
		Seconds(1.4f);
		Assert.Equal(PEDSTATE.DRIVEN, Passenger.currentState);
		Assert.False(ControllerStopTimer.DoStopController);
		Assert.Equal("Get the passenger to [FFAA11]" + M.ActiveDropGroup.MissionPrompt + "[-]", Text("MissionBriefText"));
		Seconds(2.7f);
		Assert.False(Fade.activeSelf);

		// Delivered: fade, the passenger walks away, the tip is paid.
		MoveTaxi(M.ActiveDropGroup.transform.position);
		Frames(1);
		Assert.Equal("Great job!", Text("MissionBriefText"));
		Assert.True(Fade.activeSelf);
		Seconds(1.3f);
		Assert.Equal(PEDSTATE.WALKINGAWAY, Passenger.currentState);
		Seconds(2.7f);
		Assert.Equal("Job Done!\n You earned [ffaa11]" + Tip.ToString("C2") + "![-]", Text("MessageText"));
		Assert.Equal(Tip, CashManager.playerCash, 3);
		Assert.Equal(Tip.ToString("C2"), Text("Cash"));
		Assert.Equal(1, PlayerPrefs.GetInt("Analytics_TotalJobsCompleted"));
		Assert.False(M.MissionArrowContainer.activeSelf);
	}

	[Fact]
	public void DeclineByKeyDelaysTheNextPromptAndTwoFailsBringTheTutorialBack()
	{
		Start(RuntimePlatform.WindowsPlayer);
		FirstPrompt(true);
		Press(KeyCode.Escape);
		Assert.False(Prompted);
		Assert.False(Game.Game.IsPaused);
		Assert.InRange(Until(() => Prompted, 75f), 69.9f, 70.2f);

		// Accepted by key, then out of time.
		Press(KeyCode.LeftShift);
		Assert.True(M.MissionArrowContainer.activeSelf);
		Until(() => Game.Label("MessageText").gameObject.activeInHierarchy, 50f);
		Assert.Equal("Job Failed!\nOut of time!", Text("MessageText"));
		Assert.False(M.MissionTimeContainer.activeSelf);
		Assert.Equal(1, PlayerPrefs.GetInt("Analytics_TotalJobsFailed"));

		// The next prompt comes 45 s on (accepting cleared the decline), without the tutorial.
		Assert.InRange(Until(() => Prompted, 50f), 44.8f, 45.2f);
		Assert.False(Game.Label("TutorialPad0").gameObject.activeSelf);

		// A second accepted job out of time in a row brings the accept tutorial back.
		Press(KeyCode.LeftShift);
		Until(() => !M.MissionTimeContainer.activeSelf, 50f);
		Assert.Equal(2, PlayerPrefs.GetInt("Analytics_TotalJobsFailed"));
		Until(() => Prompted, 50f);
		Assert.True(Game.Label("TutorialPad0").gameObject.activeSelf);
	}

	[Fact]
	public void TipsRiseAtSpeedAndFallOnCrashes()
	{
		FirstPrompt();
		PickUp();
		float Tip = M.currentTipValue;

		// Above 80 km/h for half a second, then stopped: the bonus is paid a second later.
		MoveTaxi(new Vector3(60, 0, 0));
		Taxi.SelfRigidbody.velocity = Taxi.TrailerControl.GetComponent<Rigidbody>().velocity = Taxi.Container.transform.forward * 25f;
		Frames(30);
		Assert.Equal("High Speed", Text("TipReason"));
		Assert.Matches(@"^\[44FF44\]\$0\.(29|30|31)\[-\]$", Text("TipChange"));
		MoveTaxi(new Vector3(60, 0, 20));
		Assert.Equal(Tip, M.currentTipValue, 3);
		Seconds(1.1f);
		Assert.InRange(M.currentTipValue - Tip, 0.28f, 0.32f);
		Tip = M.currentTipValue;

		// Against the building's side.
		MoveTaxi(new Vector3(-20.5f, 0, 100));
		Frames(1);
		Assert.Equal("Crash", Text("TipReason"));
		Assert.Equal("[FF4444]-$2[-]", Text("TipChange"));
		Assert.Equal(Tip - 2f, M.currentTipValue, 3);
		Assert.Equal((Tip - 2f).ToString("C2"), Text("TipValue"));

		// Into a traffic car.
		MoveTaxi(new Vector3(60, 0, 0));
		Seconds(1.1f);
		MoveTaxi(GameObject.Find("TrafficCar(Clone)").transform.position);
		Frames(1);
		Assert.Equal("Crash", Text("TipReason"));
		Assert.Equal("[FF4444]-$2[-]", Text("TipChange"));
		Assert.Equal(Tip - 4f, M.currentTipValue, 3);

		// Into a pedestrian: costs 4, but the tip stops at zero and shows red.
		MoveTaxi(new Vector3(60, 0, 0));
		Seconds(1.1f);
		M.currentTipValue = 3f;
		GameObject Walker = PedGenerator.Instance.GeneratePedUncached();
		Walker.transform.position = new Vector3(60, 0, 100);
		MoveTaxi(new Vector3(60, 0, 101));
		Frames(1);
		Assert.Equal("Pedestrian", Text("TipReason"));
		Assert.Equal("[FF4444]-$4[-]", Text("TipChange"));
		Assert.Equal(0f, M.currentTipValue);
		Assert.Equal("[FF4444]$0.00[-]", Text("TipValue"));
	}

	[Fact]
	public void DistanceAndTimeLabelsFollowTheDistance()
	{
		Start(RuntimePlatform.WindowsPlayer);
		EnterGame();
		Press(KeyCode.Q);
		// Debug keys: Y prompts, O fails the job.
		Press(KeyCode.Y);
		Click("Decline");
		Assert.False(Prompted);
		foreach (var Case in new[] { Tuple.Create(12.34f, "12.3m", "00:40"), Tuple.Create(1234.6f, "1235m", "01:35"), Tuple.Create(2200f, "2200m", "02:09") })
		{
			Press(KeyCode.Y);
			MoveTaxi(M.FireGroups[M.LastPromptedMissionId].pickupSpot.transform.position - new Vector3(0, 0, Case.Item1));
			Press(KeyCode.LeftShift);
			Assert.Equal(Case.Item2, Text("MissionDistance"));
			Assert.Equal(Case.Item3, Text("MissionTimeLeft"));
			Press(KeyCode.O);
			Frames(2);
		}
	}

	[Fact]
	public void PromptAvoidsTheLastPlacesAndNeverDropsWhereItPicksUp()
	{
		M.LastPlayedMissionId = 1;
		int Pickup = -1, Drop = -1;
		for (int i = 0; i < 20; i++)
		{
			M.PromptMission();
			Assert.NotEqual(Pickup, M.LastPromptedMissionId);
			Assert.NotEqual(1, M.LastPromptedMissionId);
			Assert.NotEqual(Drop, M.LastPromptedDropId);
			Assert.NotEqual(M.LastPromptedMissionId, M.LastPromptedDropId);
			Pickup = M.LastPromptedMissionId;
			Drop = M.LastPromptedDropId;
		}

		// Two places, after a job from 0 to 1 and a declined prompt from 1 to 0: the next prompt
		// comes, from the place not last played, to the other one.
		M.FireGroups.RemoveRange(2, M.FireGroups.Count - 2);
		M.LastPlayedMissionId = M.LastPromptedDropId = 0;
		M.LastPlayedDropId = M.LastPromptedMissionId = 1;
		System.Threading.Thread Prompt = new System.Threading.Thread(M.PromptMission) { IsBackground = true };
		Prompt.Start();
		Assert.True(Prompt.Join(2000), "the prompt never came");
		Assert.Equal(1, M.LastPromptedMissionId);
		Assert.Equal(0, M.LastPromptedDropId);
	}
}
