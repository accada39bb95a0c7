/*
 * Maps on-screen movement buttons to the touch input axes: a press sets the axis to plus or minus
 * 1, and a release sets it to 0.
 */
using UnityEngine;

public class PlayerMovementButtonHandler : MonoBehaviour {
	public enum Type {
		MoveForward,
		MoveBackward,
		MoveLeft,
		MoveRight,
	}

	public Type ButtonType;

	private void OnPress(bool IsDown)
	{
		switch (ButtonType)
		{
			case Type.MoveForward:
			case Type.MoveBackward:

				InputManager.Instance.SetAxis("Vertical_TouchInput", IsDown ? (ButtonType == Type.MoveForward ? 1f : -1f) : 0f);

				break;

			case Type.MoveLeft:
			case Type.MoveRight:

				InputManager.Instance.SetAxis("Horizontal_TouchInput", IsDown ? (ButtonType == Type.MoveRight ? 1f : -1f) : 0f);

				break;
		}
	}
}
