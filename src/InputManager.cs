/*
 * Merges the touch axes written by on-screen controls, keyboard keys and pad axes into clamped
 * values, and each frame decides whether controller or touch UI is shown. GameManager is called
 * only when IsControllerActive changes, so the UI mode switches once per change, not every frame.
 * The button getters pick pad buttons through MainController.Type, which Update keeps current.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Touch axes, keyboard and pad in one place. A connected pad or a key press makes the controller
/// active (controller UI); a touch while on keyboard, or the pad going away, returns to touch UI.
/// </summary>
public class InputManager : MonoBehaviour
{
	public enum ButtonMapType
	{
		Keyboard,
		Xbox,
		Sony,
		Amazon,
		Default
	}

	public enum MovementType
	{
		Movement, // W/A/S/D, left stick
		Rotation, // arrow keys, right stick
		Both
	}

	[System.Serializable]
	public class ControllerData
	{
		public ButtonMapType Type = ButtonMapType.Keyboard;
	}

	public static InputManager Instance;

	public ControllerData MainController = new ControllerData();
	public bool IsControllerActive { get; private set; }
	public int TouchHandbrake { get; private set; }

	/// <summary>
	/// Filled by SetAxis from the touch controls; an axis that was never set reads as 0 in
	/// GetTouchAxis.
	/// </summary>
	readonly Dictionary<string, float> TouchAxes = new Dictionary<string, float>();

	/// <summary>
	/// A GetKeyDown on any of these in KeyboardUsed switches to keyboard mode; they are the keys
	/// the getters below read.
	/// </summary>
	static readonly KeyCode[] KeyboardKeys = { KeyCode.W, KeyCode.A, KeyCode.S, KeyCode.D, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.LeftShift, KeyCode.Q, KeyCode.C };

	void Awake()
	{
		Instance = Instance == null ? this : Instance;
	}

	void Update()
	{
		string PadName = null;
		// Empty entries are skipped, and the first non-empty name counts as the connected pad.
		foreach (string Name in Input.GetJoystickNames())
		{
			if (!string.IsNullOrEmpty(Name))
			{
				PadName = Name;
				break;
			}
		}

		// Starts from the current state, so a frame with nothing new (keyboard type, no touches)
		// leaves the mode as it is.
		bool WantActive = IsControllerActive;
		if (PadName != null)
		{
			MainController.Type = PadType(PadName.ToLowerInvariant());
			WantActive = true;
		}
		else if (KeyboardUsed())
		{
			MainController.Type = ButtonMapType.Keyboard;
			WantActive = true;
		}
		else if (MainController.Type != ButtonMapType.Keyboard || UICamera.activeTouches.Count > 0)
		{
			// No pad is listed and no key was pressed. A type other than Keyboard means the pad
			// went away, and a touch in keyboard mode means the player went back to the screen.
			WantActive = false;
		}

		if (WantActive != IsControllerActive)
		{
			IsControllerActive = WantActive;
			if (IsControllerActive)
				GameManager.Instance.SetControllerUIMode();
			else
				GameManager.Instance.SetTouchUIMode();
		}
	}

	/// <summary>
	/// Tests run in order, so a name containing both "xbox" and "sony" counts as Xbox. A name that
	/// matches none gives Default, which uses the Xbox button numbers.
	/// </summary>
	static ButtonMapType PadType(string Name)
	{
		if (Name.Contains("xbox") || Name.Contains("xinput") || Name.Contains("microsoft"))
			return ButtonMapType.Xbox;
		if (Name.Contains("sony") || Name.Contains("playstation") || Name.Contains("wireless controller") || Name.Contains("dualshock"))
			return ButtonMapType.Sony;
		if (Name.Contains("amazon") || Name.Contains("fire game"))
			return ButtonMapType.Amazon;
		return ButtonMapType.Default;
	}

	bool KeyboardUsed()
	{
		foreach (KeyCode Key in KeyboardKeys)
		{
			if (Input.GetKeyDown(Key))
				return true;
		}
		return false;
	}

	// Pad buttons in Unity's joystick numbering (Xbox: 0 A, 1 B, 3 Y, 4 LB, 5 RB, 6 Back;
	// Sony: 2 Circle, 3 Triangle, 8 Share).
	KeyCode PadButton(int XboxButton, int SonyButton)
	{
		return KeyCode.JoystickButton0 + (MainController.Type == ButtonMapType.Sony ? SonyButton : XboxButton);
	}

	public void SetAxis(string AxisName, float Value)
	{
		TouchAxes[AxisName] = Value;
	}

	float GetTouchAxis(string AxisName)
	{
		float Value;
		return TouchAxes.TryGetValue(AxisName, out Value) ? Value : 0f;
	}

	public void SetTouchHandbrake(int Value)
	{
		TouchHandbrake = Value;
	}

	static float KeyAxis(KeyCode Positive, KeyCode Negative)
	{
		return (Input.GetKey(Positive) ? 1f : 0f) - (Input.GetKey(Negative) ? 1f : 0f);
	}

	/// <summary>
	/// Sums every source the type allows, then clamps the sum. For example, touch 0.6 plus W held
	/// (1) gives 1.6, returned as 1, and W and S held together cancel to 0. Both reads all sources
	/// except the right stick.
	/// </summary>
	public float GetAcceleration(MovementType Type)
	{
		float Value = 0f;
		if (Type != MovementType.Rotation)
			Value += GetTouchAxis("Vertical_TouchInput") + KeyAxis(KeyCode.W, KeyCode.S) + Input.GetAxis("left_analog_vertical");
		if (Type != MovementType.Movement)
			Value += KeyAxis(KeyCode.UpArrow, KeyCode.DownArrow);
		if (Type == MovementType.Both)
			Value += GetTouchAxis("Acceleration"); // the tilt mode's pedals
		if (Type == MovementType.Rotation)
			Value += Input.GetAxis("right_analog_vertical");
		return Mathf.Clamp(Value, -1f, 1f);
	}

	/// <summary>
	/// Same scheme as GetAcceleration without the pedals axis: D counts +1 and A counts -1.
	/// </summary>
	public float GetHorizontalTurn(MovementType Type)
	{
		float Value = 0f;
		if (Type != MovementType.Rotation)
			Value += GetTouchAxis("Horizontal_TouchInput") + KeyAxis(KeyCode.D, KeyCode.A) + Input.GetAxis("left_analog_horizontal");
		if (Type != MovementType.Movement)
			Value += KeyAxis(KeyCode.RightArrow, KeyCode.LeftArrow);
		if (Type == MovementType.Rotation)
			Value += Input.GetAxis("right_analog_horizontal");
		return Mathf.Clamp(Value, -1f, 1f);
	}

	/// <summary>
	/// A named pad axis (e.g. "right_analog_vertical"), -1..1.
	/// </summary>
	public float GetControllerInputValue(string AxisName)
	{
		return Mathf.Clamp(Input.GetAxis(AxisName), -1f, 1f);
	}

	public bool GetBackscreenKey()
	{
		return Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(PadButton(6, 8));
	}

	public bool GetRightButtonDown()
	{
		return Input.GetKeyDown(KeyCode.Q) || Input.GetKeyDown(PadButton(1, 2));
	}

	public bool GetRightButtonUp()
	{
		return Input.GetKeyUp(KeyCode.Q) || Input.GetKeyUp(PadButton(1, 2));
	}

	public bool GetTopButton()
	{
		return Input.GetKeyDown(KeyCode.C) || Input.GetKeyDown(PadButton(3, 3));
	}

	public bool GetLeftBumperButton()
	{
		return Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.JoystickButton4);
	}

	/// <summary>
	/// Pad only; no key is mapped.
	/// </summary>
	public bool GetRightBumperButton()
	{
		return Input.GetKeyDown(KeyCode.JoystickButton5);
	}
}
