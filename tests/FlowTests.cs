/*
 * Drives the game through the GameTest harness: each test starts on a fresh scene and an empty
 * saved-data folder. A test acts through taps, key presses, billing events or PlayerPrefs,
 * advances frames or seconds, then asserts on screens, labels, audio, PlayerPrefs and log lines.
 * Restart closes and rebuilds the scene on the same saved data, so assertions after it check what
 * was persisted.
 */
using System;
using System.Reflection;
using UnityEngine;
using Xunit;
using ST = ScreenManager.ScreenType;

/// <summary>Start, play, pause and back, quit to menu, purchases, notifications and exit stats.</summary>
public class FlowTests : GameTest
{
	/// <summary>
	/// Expects the Screens list to be ordered so that each ScreenType value, cast to int, is that
	/// screen's index.
	/// </summary>
	bool Shown(ST Type) { return Game.Screens.Screens[(int)Type].activeSelf; }
	string Text(string Name) { return Game.Label(Name).text; }
	/// <summary>
	/// Reads the mixer's exposed MasterVolume parameter in decibels; the pause test expects -80
	/// while paused and 0 after resuming.
	/// </summary>
	float Volume() { float V; Game.Game.MainAudioMixer.GetFloat("MasterVolume", out V); return V; }

	/// <summary>
	/// Holds the key for one frame, then releases it for one frame. Code reacting on key-down sees
	/// one press, and the release is processed before the next step.
	/// </summary>
	protected static void Press(KeyCode Key)
	{
		Input.SetKey(Key, true);
		Frames(1);
		Input.SetKey(Key, false);
		Frames(1);
	}

	// The billing plugin raises these; the stand-in never does by itself.
	static void RaiseBilling(string Event, params object[] Args)
	{
		// An event with no subscribers has a null field and DynamicInvoke would then throw, so the
		// game's handlers must be registered before this is called.
		Delegate D = (Delegate)typeof(GoogleIABAgent).GetField(Event, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		D.DynamicInvoke(Args);
	}

	[Fact]
	public void StartShowsMenuWithMusicAndAppliesSavedSettings()
	{
		Assert.True(Shown(ST.Menu));
		Assert.False(Shown(ST.Ingame) || Shown(ST.Pause) || Shown(ST.Loading) || Shown(ST.ControlSelect));
		AudioSource Music = SoundManager.Instance.MusicSource;
		Assert.True(Music.isPlaying);
		Assert.Equal("MenuMusic", Music.clip.name);
		Assert.Equal("Real City [FFFF00]Taxi Driving [-] Driving Sim", Text("Title"));
		Assert.True(AdMob_Manager.Instance.EnableAdMob);
		Assert.True(Game.Button("FuelBar").activeSelf);

		// Saves the settings and analytics blocks one at a time, then restarts. The second half
		// checks what start applies from saved data: tilt containers, left-handed pedals, the Pro
		// title, and hidden ads and fuel bar.
		Game.Saves.PlayerSettings.ControlMethod = GameManager.ControlMethods.Tilt;
		Game.Saves.PlayerSettings.IsRightHanded = false;
		Game.Saves.PlayerAnalytics.HasPurchasedAnything = true;
		Game.Saves.SaveSingle(SaveDataManager.SaveDataTypes.SavedData_Settings);
		Game.Saves.SaveSingle(SaveDataManager.SaveDataTypes.SavedData_Analytics);
		Restart();

		Assert.Equal(GameManager.ControlMethods.Tilt, Game.Game.SelectedControlMethod);
		Assert.True(Game.Game.TiltControlsContainer.activeSelf);
		Assert.False(Game.Game.ButtonControlsContainer.activeSelf);
		// Handedness is seen through which pedal's parent is active: GasLeft's shows and Gas's is
		// hidden.
		Assert.True(Game.Button("GasLeft").transform.parent.gameObject.activeSelf);
		Assert.False(Game.Button("Gas").transform.parent.gameObject.activeSelf);
		Assert.Equal("Switch to right handed mode", Text("HandedModeLabel"));
		Assert.EndsWith("Pro[-]", Text("Title"));
		Assert.False(AdMob_Manager.Instance.EnableAdMob);
		Assert.False(Game.Button("FuelBar").activeSelf);
	}

	[Theory]
	[InlineData(0f, 17f)]
	[InlineData(31f, 17f)]
	[InlineData(25f, 25f)]
	public void StartTakesSavedSensitivityOnlyWithin10To30(float Saved, float Expected)
	{
		// Both 0 and 31 fall outside 10 to 30, so start falls back to 17; 25 is kept.
		PlayerPrefs.SetFloat("Settings_RotationSensitivity", Saved);
		Restart();
		Assert.Equal(Expected, Game.Game.RotationSensitivity);
	}

	[Fact]
	public void PlayLoadsTrafficAndVehicleThenAsksControlsOverTheGame()
	{
		Click("Play");
		Assert.True(Shown(ST.Loading));
		Assert.False(Shown(ST.Menu));
		Seconds(2f);

		// This is the count at normal quality; LowQualityLoadsLessTraffic expects 35 with the
		// low-quality flag.
		Assert.Equal(120, Game.Traffic.TotalAIVehicles);
		VehicleData Taxi = Game.Vehicles.GetActiveVehicle();
		Assert.True(Taxi.Container.activeSelf);
		Assert.False(Game.Vehicles.Vehicles[1].Container.activeSelf);
		Assert.True(Vector3.Distance(Game.Game.SpawnPositions[0].position, Taxi.Container.transform.position) < 1f);
		Assert.Equal(CameraManager.CameraMode.IngameDriving, Game.Cameras.CurrentCameraMode);
		Assert.True(Vector3.Distance(Game.Cameras.MainCamera.transform.position, Taxi.Container.transform.position) < 30f);
		Assert.False(Game.Game.menuModels[0].activeSelf);
		Assert.False(Shown(ST.Loading));
		// First launch: the control choice lies over the in-game screen.
		Assert.True(Shown(ST.ControlSelect));
		Assert.True(Shown(ST.Ingame));

		// Picking a control method closes only the selection overlay; the in-game screen stays
		// shown.
		Click("ControlButtons");
		Assert.False(Shown(ST.ControlSelect));
		Assert.True(Shown(ST.Ingame));
		Assert.True(Game.Game.ButtonControlsContainer.activeSelf);
	}

	[Fact]
	public void LowQualityLoadsLessTraffic()
	{
		// Rebuilds the scene over the one the constructor started, this time with the low-quality
		// flag set.
		Start(RuntimePlatform.Android, true);
		Click("Play");
		Seconds(2f);
		Assert.Equal(35, Game.Traffic.TotalAIVehicles);
	}

	[Fact]
	public void BackKeyPausesThenTogglesBackScreenAndResumeRestores()
	{
		// Outside the game the back key opens the back screen, and closing it unpauses.
		Press(KeyCode.Escape);
		Assert.True(Shown(ST.Backscreen) && Shown(ST.Menu));
		Assert.Equal(0f, Time.timeScale);
		Press(KeyCode.Escape);
		Assert.False(Shown(ST.Backscreen));
		Assert.Equal(1f, Time.timeScale);

		EnterGame();
		// In game, the first Escape pauses: time stops and the master volume drops to silence.
		Press(KeyCode.Escape);
		Assert.True(Shown(ST.Pause));
		Assert.False(Shown(ST.Ingame));
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(-80f, Volume());

		// A second Escape opens the back screen over Pause and a third closes it. The game stays
		// paused with time stopped until Resume.
		Press(KeyCode.Escape);
		Assert.True(Shown(ST.Backscreen) && Shown(ST.Pause));
		Press(KeyCode.Escape);
		Assert.False(Shown(ST.Backscreen));
		Assert.True(Game.Game.IsPaused);
		Assert.Equal(0f, Time.timeScale);

		Click("Resume");
		Assert.True(Shown(ST.Ingame));
		Assert.False(Game.Game.IsPaused);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(0f, Volume());
		Assert.True(Game.Game.TimeSincePaused < 0.1f);
	}

	[Fact]
	public void PausingWithdrawsAnOpenJobPrompt()
	{
		EnterGame();
		// After 10.5 seconds in game, the first job prompt is expected to be up.
		Seconds(10.5f);
		Assert.True(Game.Missions.IsMissionPrompted);
		Assert.True(Game.Missions.MissionPromptContainer.activeSelf);

		Click("Pause");
		Assert.True(Shown(ST.Pause));
		Assert.False(Game.Missions.IsMissionPrompted);
		Assert.False(Game.Missions.MissionPromptContainer.activeSelf);
	}

	[Fact]
	public void QuitToMenuResetsTheGameAndFailsTheJobSilently()
	{
		EnterGame();
		Seconds(10.5f);
		Click("Accept");
		Assert.True(Game.Missions.IsInMission);
		// Holds the gas so that quitting has an input to zero, as checked through GetAcceleration
		// below.
		Game.Button("Gas").SendMessage("OnPress", true);
		Frames(5);

		Click("Pause");
		Click("QuitToMenu");
		Assert.True(Shown(ST.Menu));
		Assert.False(Shown(ST.Ingame) || Shown(ST.Pause));
		Assert.All(Game.Vehicles.Vehicles, V => Assert.False(V.Container.activeSelf));
		Assert.All(Game.Vehicles.Vehicles, V => Assert.False(V.TrailerContainer.activeSelf));
		Assert.Equal(0, Game.Traffic.TotalAIVehicles);
		Assert.False(Game.Missions.IsInMission);
		// The open job counts as failed in analytics but shows no failure message; a null label
		// text is treated as empty.
		Assert.Equal(1, PlayerPrefs.GetInt("Analytics_TotalJobsFailed"));
		Assert.DoesNotContain("Job Failed", Text("MessageText") ?? "");
		Assert.Equal(0f, Game.Inputs.GetAcceleration(InputManager.MovementType.Both));
		Assert.Equal(CameraManager.CameraMode.Menu, Game.Cameras.CurrentCameraMode);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(SoundManager.Instance.MusicSource.isPlaying);
		Assert.True(Game.Game.menuModels[0].activeSelf);
	}

	[Fact]
	public void CompletedPurchaseMakesProSavesAndRefreshesVehicles()
	{
		// Clears the label first so the check below proves the purchase refreshed it.
		Game.Label("Unlock1").text = "";
		RaiseBilling("OnPurchaseCompleted", new GoogleIABReceipt { sku = "premium_price1" });

		Assert.Equal("Successfully Upgraded to Pro!", Text("PopupTitle"));
		Assert.True(Game.Button("PopupClose").activeInHierarchy);
		Assert.False(AdMob_Manager.Instance.EnableAdMob);
		Assert.False(Game.Button("FuelBar").activeSelf);
		Assert.Equal(1, PlayerPrefs.GetInt("Analytics_HasPurchasedAnything"));
		Assert.NotEqual("", Text("Unlock1"));
		Restart();
		Assert.EndsWith("Pro[-]", Text("Title"));
	}

	[Theory]
	[InlineData("OnPurchaseCompleted", "Invalid Purchase!", "Something went wrong")]
	[InlineData("OnPurchaseFailed", "Purchase Failed!", "card declined")]
	[InlineData("OnPurchaseCancelled", "Purchase Cancelled!", "You cancelled the purchase!")]
	public void PurchaseThatDidNotGoThroughOnlyTellsThePlayer(string Event, string Title, string Body)
	{
		// Builds each event's arguments: a completed receipt whose SKU is not premium_price1, a
		// failure with SKU and reason, or a cancel with the SKU alone.
		object[] Args = Event == "OnPurchaseCompleted" ? new object[] { new GoogleIABReceipt { sku = "coins" } }
			: Event == "OnPurchaseFailed" ? new object[] { "premium", "card declined" } : new object[] { "premium" };
		RaiseBilling(Event, Args);

		Assert.Equal(Title, Text("PopupTitle"));
		Assert.StartsWith(Body, Text("PopupBody"));
		// None of the three outcomes turns ads off or records a purchase.
		Assert.True(AdMob_Manager.Instance.EnableAdMob);
		Assert.Equal(0, PlayerPrefs.GetInt("Analytics_HasPurchasedAnything"));
	}

	[Fact]
	public void NotificationsAreLoggedAndExitStatsAtQuit()
	{
		Assert.Contains(Log, L => L.Contains("notification handlers registered"));
		// One delivery with the flag true logs both a Received and an Opened analytics line, each
		// ending in 0.
		OneSignal.DeliverNotification("Weekend bonus", true);
		Assert.Contains("Analytics: Notification Events / Received Notification / Weekend bonus / 0", Log);
		Assert.Contains("Analytics: Notification Events / Opened Notification / Weekend bonus / 0", Log);

		Restart();
		// The restart quits the first session. Exactly four lines begin with the zero fuels and
		// refills prefix, and one ends in zero total miles.
		Assert.Equal(4, Log.FindAll(L => L.StartsWith("Analytics: Session Exit Stats / 0 Fuels, 0 Refills / ")).Count);
		Assert.Contains(Log, L => L.EndsWith(" Miles Driven (Total) / 0"));
	}

	[Fact]
	public void DebugKeysOnWindowsPromptMoveAndFailJobs()
	{
		Restart(RuntimePlatform.WindowsPlayer);
		EnterGame();
		FireMissionManager F = Game.Missions;
		Transform Taxi = Game.Vehicles.GetActiveVehicle().Container.transform;

		Press(KeyCode.Y);
		Assert.True(F.IsMissionPrompted);
		Press(KeyCode.U);
		Assert.Equal(F.FireGroups[F.LastPromptedMissionId].pickupSpot.transform.position, Taxi.position);
		Press(KeyCode.I);
		Assert.Equal(F.FireGroups[F.LastPromptedDropId].pickupSpot.transform.position, Taxi.position);

		Press(KeyCode.X);
		Assert.False(F.IsMissionPrompted);
		Seconds(12f);
		Assert.False(F.IsMissionPrompted);

		Press(KeyCode.O);
		Assert.Equal("Job Failed!\nTest Condition", Text("MessageText"));
		Assert.Equal(1, PlayerPrefs.GetInt("Analytics_TotalJobsFailed"));
	}

	[Fact]
	public void DebugKeysDoNothingOnAPhone()
	{
		// On the default Android platform, the same Y and O presses neither prompt nor fail a job.
		EnterGame();
		Press(KeyCode.Y);
		Press(KeyCode.O);
		Assert.False(Game.Missions.IsMissionPrompted);
		Assert.Equal(0, PlayerPrefs.GetInt("Analytics_TotalJobsFailed"));
	}

	[Fact]
	public void ControllerHandbrakeHoldsWhileTheRightButtonIsHeld()
	{
		EnterGame();
		EVP.VehicleController Drive = Game.Vehicles.GetActiveVehicle().Container.GetComponent<EVP.VehicleController>();
		// Runs once with no pad name and the Q key, and once with a named pad and JoystickButton2.
		// While held, each key must set the handbrake on the input manager and the vehicle
		// controller; two frames after release, both must be cleared.
		foreach (var Pad in new[] { new { Name = "", Key = KeyCode.Q }, new { Name = "Wireless Controller", Key = KeyCode.JoystickButton2 } })
		{
			Input.SetJoystickNames(Pad.Name);
			Input.SetKey(Pad.Key, true);
			Frames(5);
			Assert.True(Game.Inputs.IsControllerActive);
			Assert.Equal(1, Game.Inputs.TouchHandbrake);
			Assert.Equal(1f, Drive.handbrakeInput);
			Input.SetKey(Pad.Key, false);
			Frames(2);
			Assert.Equal(0, Game.Inputs.TouchHandbrake);
			Assert.Equal(0f, Drive.handbrakeInput);
		}
	}
}
