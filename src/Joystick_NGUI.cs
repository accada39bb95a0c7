using UnityEngine;

/// <summary>
/// On-screen joystick: dragging moves the thumb within Radius and writes the touch axes; letting go
/// brings it back to the centre.
/// </summary>
public class Joystick_NGUI : MonoBehaviour
{
	public static Joystick_NGUI Instance;

	public Transform Thumb;
	public float Radius = 60f;

	Vector2 Offset;

	void Awake()
	{
		Instance = Instance == null ? this : Instance;
	}

	void OnDrag(Vector2 Delta)
	{
		Offset = Vector2.ClampMagnitude(Offset + Delta, Radius);
		Thumb.localPosition = new Vector3(Offset.x, Offset.y, 0f);
		InputManager.Instance.SetAxis("Horizontal_TouchInput", Offset.x / Radius);
		InputManager.Instance.SetAxis("Vertical_TouchInput", Offset.y / Radius);
	}

	void OnPress(bool IsDown)
	{
		if (!IsDown)
			ResetPosition();
	}

	public void ResetPosition()
	{
		Offset = Vector2.zero;
		Thumb.localPosition = Vector3.zero;
		if (InputManager.Instance != null)
		{
			InputManager.Instance.SetAxis("Horizontal_TouchInput", 0f);
			InputManager.Instance.SetAxis("Vertical_TouchInput", 0f);
		}
	}
}
