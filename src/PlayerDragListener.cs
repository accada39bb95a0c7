/*
 * Turns UI drag, scroll and double-click events on this object, plus controller sticks polled in
 * Update, into camera or player-look changes. In vehicle mode a drag orbits the camera and a
 * two-finger drag zooms by pinch. On foot, drags feed the player's wanted rotation.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerDragListener : MonoBehaviour
{
	private float LastPinchDistance = 0;
	/// <summary>
	/// Set while a pinch runs, so the first pinch frame only records a distance instead of zooming
	/// from a stale one.
	/// </summary>
	private bool LastFramePinch = false;

	private void OnDrag(Vector2 Delta)
	{
        //Prevents Movement on Screen while driving (Except Pinch to Zoom)
        if (GameManager.Instance.IsInVehicleMode) {

            List<UICamera.MouseOrTouch> Touches = UICamera.activeTouches;
            int ValidTouchCount = 0;
            List<Vector2> Positions = new List<Vector2>();
            for (int i = 0; i < Touches.Count; i++)
            {
                UICamera.MouseOrTouch MT = Touches[i];
                // Counts only touches whose drag has started and which are currently over this
                // object.
                if (MT.dragStarted && MT.current == gameObject)
                {
                    ValidTouchCount++;
                    Positions.Add(MT.pos);
                }
            }


            if (ValidTouchCount != 2)
            {
                // 360 px of horizontal drag changes the angle by -1, and 180 px of vertical drag
                // changes the height by 1.
                CameraManager.Instance.MoveAngleDelta(-Delta.x / 360);
                CameraManager.Instance.MoveHeightDelta(Delta.y / 180);
                LastFramePinch = false;
            } else
            {
                float NewPinchDistance = Vector2.Distance(Positions[0], Positions[1]);

                if (LastFramePinch)
                {
                    // Spreading the fingers from 200 to 260 px gives (200 - 260) / 100 = -0.6, so
                    // spreading sends a negative zoom delta.
                    CameraManager.Instance.MoveZoomDelta((LastPinchDistance - NewPinchDistance) / 100f);
                }

                LastPinchDistance = NewPinchDistance;

                LastFramePinch = true;
            }
        } else
        {
            GameManager.Instance.Player.SetWantedRotationPlayer(Delta);
        }
	}

	private void OnDoubleClick()
	{
		CameraManager.Instance.ResetManualCameraMovement(true);
	}

	private void OnScroll(float Delta) {
            CameraManager.Instance.MoveZoomDelta(Delta / 10);
	}

	private void OnDragEnd()
	{
		// Ending the drag breaks the pinch chain, so the next pinch starts fresh.
		LastFramePinch = false;
	}

	private void Update()
	{
		if (InputManager.Instance.IsControllerActive && ScreenManager.Instance.IsIngame())
		{
			Vector2 ControllerValues = Vector2.zero;
            // The right stick drives the camera in vehicle mode or on non-keyboard devices; on
            // foot with a keyboard, the rotation axes go to the player, scaled by 25.
            if (GameManager.Instance.IsInVehicleMode || InputManager.Instance.MainController.Type != InputManager.ButtonMapType.Keyboard)
            {
                ControllerValues.y = InputManager.Instance.GetControllerInputValue("right_analog_vertical");
                ControllerValues.x = InputManager.Instance.GetControllerInputValue("right_analog_horizontal");
                CameraManager.Instance.MoveAngleDelta(-ControllerValues.x / 25);
                CameraManager.Instance.MoveHeightDelta(ControllerValues.y / 60);
            }
            else {
                //use same as mouse.
                ControllerValues.y = InputManager.Instance.GetAcceleration(InputManager.MovementType.Rotation);
                ControllerValues.x = InputManager.Instance.GetHorizontalTurn(InputManager.MovementType.Rotation);
                GameManager.Instance.Player.SetWantedRotationPlayer(ControllerValues * 25f);
            }
		}
	}
}
