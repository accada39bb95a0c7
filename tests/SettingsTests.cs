/*
 * Exercises settings through taps, screen switches, drags and simulated controllers, then reads
 * back the game's flags, the active UI containers, label texts and PlayerPrefs. Several tests
 * restart the game on the same saved data to prove that a choice was stored and is applied again
 * at start. The sensitivity tests trace one mapping between the sensitivity value and the scroll
 * bar's 0 to 1 position.
 */
using UnityEngine;
using Xunit;
using ST = ScreenManager.ScreenType;

/// <summary>Settings: control method, handed mode, sensitivity bar, touch or controller UI, controller prompts.</summary>
public class SettingsTests : GameTest
{
	/// <summary>
	/// The bar is split at the default 17 into two linear halves: 10 to 17 fills 0 to 0.5, and 17
	/// to 30 fills 0.5 to 1.
	/// </summary>
	UIScrollBar Bar { get { return Game.Button("SensitivityBar").GetComponent<UIScrollBar>(); } }
	bool Shown(ST Type) { return Game.Screens.Screens[(int)Type].activeSelf; }

	static void Press(KeyCode Key)
	{
		Input.SetKey(Key, true);
		Frames(1);
		Input.SetKey(Key, false);
		Frames(1);
	}

	[Fact]
	public void ChosenControlMethodIsKeptAndNotAskedAgain()
	{
		Click("SettingsTilt");
		Assert.True(Game.Game.TiltControlsContainer.activeSelf);
		Assert.False(Game.Game.ButtonControlsContainer.activeSelf);

		Restart();
		Assert.Equal(GameManager.ControlMethods.Tilt, Game.Game.SelectedControlMethod);
		Assert.True(Game.Saves.PlayerAnalytics.HasSelectedControls);
		Assert.True(Game.Game.TiltControlsContainer.activeSelf);
		Game.Game.EnterGame();
		Seconds(2f);
		Assert.True(Shown(ST.Ingame));
		Assert.False(Shown(ST.ControlSelect));

		Click("SettingsButtons");
		Assert.True(Game.Game.ButtonControlsContainer.activeSelf);
		Assert.False(Game.Game.TiltControlsContainer.activeSelf);
		// The Buttons setting is stored as the Joystick enum value, read back as an int.
		Assert.Equal((int)GameManager.ControlMethods.Joystick, PlayerPrefs.GetInt("Settings_ControlMethod"));
	}

	[Fact]
	public void HandedModeSwapsPedalsLabelAndIsSaved()
	{
		GameObject Right = Game.Game.RightHandedObjects[0], Left = Game.Game.LeftHandedObjects[0];
		Assert.Equal("Switch to left handed mode", Game.Label("HandedModeLabel").text);

		Click("HandedMode");
		Assert.Equal("Switch to right handed mode", Game.Label("HandedModeLabel").text);
		Assert.True(Left.activeSelf);
		Assert.False(Right.activeSelf);
		// The fallback passed to GetInt is the opposite of the expected value, so this check fails
		// if the key was never written.
		Assert.Equal(0, PlayerPrefs.GetInt("Settings_IsRightHanded", 1));

		Click("HandedMode");
		Assert.Equal("Switch to left handed mode", Game.Label("HandedModeLabel").text);
		Assert.True(Right.activeSelf);
		Assert.False(Left.activeSelf);
		Assert.Equal(1, PlayerPrefs.GetInt("Settings_IsRightHanded", 0));
	}

	// The bar is set from the sensitivity each time the settings show (17 sits mid-bar).
	[Theory]
	[InlineData(10f, 0f, 10f)]
	[InlineData(23.5f, 0.75f, 23.5f)]
	[InlineData(30f, 1f, 30f)]
	[InlineData(5f, 0f, 10f)]
	public void SensitivityBarShowsTheSensitivity(float Sensitivity, float BarValue, float After)
	{
		// The first show checks the default 17 at 0.5. Switching to Menu makes the next Pause a
		// fresh show, which re-reads the sensitivity. For example, 23.5 = 17 + 6.5 of the upper 13
		// gives 0.75. A sensitivity of 5 lies below the range, so it shows 0 and is raised to 10.
		Game.Screens.SetScreen(ST.Pause, true);
		Assert.Equal(0.5f, Bar.value, 3);
		Game.Screens.SetScreen(ST.Menu, true);

		Game.Game.RotationSensitivity = Sensitivity;
		Game.Screens.SetScreen(ST.Pause, true);
		Assert.Equal(BarValue, Bar.value, 3);
		Assert.Equal(After, Game.Game.RotationSensitivity, 3);
	}

	[Theory]
	[InlineData(-0.25f, 13.5f)]
	[InlineData(0.25f, 23.5f)]
	public void DraggingTheBarSetsSensitivitySavedWhenTheDragEnds(float Move, float Expected)
	{
		Game.Screens.SetScreen(ST.Pause, true);
		GameObject B = Game.Button("SensitivityBar");
		// Moves the bar a quarter of its background width. From 0.5 to 0.25 gives 10 + 7 × 0.5 =
		// 13.5, and to 0.75 gives 23.5. The live value changes during the drag, but the stored
		// setting stays 17 until OnDragEnd.
		B.SendMessage("OnDrag", new Vector2(Move * Bar.backgroundWidget.width, 0));
		Assert.Equal(Expected, Game.Game.RotationSensitivity, 3);
		Assert.Equal(17f, Game.Saves.PlayerSettings.RotationSensitivity);

		B.SendMessage("OnDragEnd");
		Assert.Equal(Expected, PlayerPrefs.GetFloat("Settings_RotationSensitivity"), 3);
		Restart();
		Assert.Equal(Expected, Game.Game.RotationSensitivity, 3);
	}

	[Fact]
	public void ControllerInAndOutOfUseSwitchesTheUI()
	{
		GameObject TouchUI = Game.Game.ButtonControlsContainer.transform.parent.gameObject, Hints = Game.Label("ControllerHintText").transform.parent.gameObject;
		Click("SettingsTilt");
		Assert.True(TouchUI.activeSelf);
		Assert.False(Hints.activeSelf);

		// The pad is typed Xbox from its name alone and swaps touch controls for controller hints.
		// Clearing the names restores touch and keeps the tilt choice.
		Input.SetJoystickNames("Xbox Wireless Controller");
		Frames(1);
		Assert.Equal(InputManager.ButtonMapType.Xbox, Game.Inputs.MainController.Type);
		Assert.False(TouchUI.activeSelf);
		Assert.True(Hints.activeSelf);

		Input.SetJoystickNames();
		Frames(1);
		Assert.True(TouchUI.activeSelf);
		Assert.False(Hints.activeSelf);
		Assert.True(Game.Game.TiltControlsContainer.activeSelf);

		// A key makes the keyboard the controller until the screen is touched.
		Press(KeyCode.W);
		// Extra frames after the release let the keyboard take over as controller before the hints
		// are checked.
		Frames(3);
		Assert.True(Hints.activeSelf);
		UICamera.activeTouches.Add(new UICamera.MouseOrTouch());
		Frames(1);
		UICamera.activeTouches.Clear();
		Assert.True(TouchUI.activeSelf);
		Assert.False(Hints.activeSelf);
	}

	[Fact]
	public void JobPromptNamesTheKeysOfTheControllerInUse()
	{
		// The Windows player is needed for the Y key, which prompts a job here.
		Restart(RuntimePlatform.WindowsPlayer);
		EnterGame();
		var Cases = new[]
		{
			new { Pad = "", Accept = "LSHIFT", Decline = "ESC" },
			new { Pad = "Xbox Wireless Controller", Accept = "LB", Decline = "RB" },
			new { Pad = "Wireless Controller", Accept = "LB", Decline = "RB" },
			new { Pad = "Amazon Fire Game Controller", Accept = "LB", Decline = "RB" },
			new { Pad = "Generic USB Joystick", Accept = "LB", Decline = "BACK" },
		};
		// An initial key press makes the keyboard the controller, so the empty-name case shows
		// keyboard keys.
		Press(KeyCode.W);
		foreach (var C in Cases)
		{
			Input.SetJoystickNames(C.Pad);
			Press(KeyCode.Y);
			Assert.True(Game.Missions.IsMissionPrompted);
			// Each key name is wrapped as [[c]NAME[/c]] inside the prompt labels.
			Assert.Equal("Accept [[c]" + C.Accept + "[/c]]", Game.Label("AcceptKey").text);
			Assert.Equal("Decline [[c]" + C.Decline + "[/c]]", Game.Label("DeclineKey").text);
			// Declining clears the prompt so the next case can raise a fresh one.
			Click("Decline");
			Assert.False(Game.Missions.IsMissionPrompted);
		}
		// The DPAD note is shown once.
		Assert.Single(Log.FindAll(L => L.Contains("A DPAD controller is required")));
	}
}
