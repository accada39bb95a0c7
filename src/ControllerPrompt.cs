/*
 * Shows an accept or decline prompt for a mission with the button for the current controller, and
 * while enabled polls that input each frame to trigger the parent ButtonHandler. The decline
 * prompt marks the game's back button as busy on enable; whichever prompt fires clears that flag
 * after calling OnControllerSelect. ButtonHandler is fetched from a parent in Awake, so one must
 * exist above this label.
 */
using UnityEngine;

public class ControllerPrompt : MonoBehaviour {
  public enum ButtonAction {
    AcceptMission,
    DeclineMission
  }

  public ButtonAction Action;

  private UILabel SelfLabel;
  private ButtonHandler ParentButtonHandler;

  /// <summary>
  /// Set after the DPAD toast is shown and never reset, so each component shows it at most once
  /// across enables.
  /// </summary>
  private bool HasPromptedDpadRequirement;

  private void Awake() {
    SelfLabel = GetComponent<UILabel>();
    ParentButtonHandler = GetComponentInParent<ButtonHandler>();
  }

  private void OnEnable() {
    switch (Action) {
      case ButtonAction.AcceptMission:
      switch (InputManager.Instance.MainController.Type) {
        case InputManager.ButtonMapType.Keyboard:
          SelfLabel.text = "Accept [[c]LSHIFT[/c]]";
          break;
        case InputManager.ButtonMapType.Xbox:
        case InputManager.ButtonMapType.Sony:
          SelfLabel.text = "Accept [[c]LB[/c]]";
          break;
        // Amazon, Default and any unlisted controller type show LB plus the one-time DPAD toast;
        // only Keyboard, Xbox and Sony skip it.
        case InputManager.ButtonMapType.Amazon:
        case InputManager.ButtonMapType.Default:
          SelfLabel.text = "Accept [[c]LB[/c]]";
          if (HasPromptedDpadRequirement == false) {
            JarLoader.DisplayToastMessage("Note: A DPAD controller is required to play missions!");
            HasPromptedDpadRequirement = true;
          }
          break;
        default:
          SelfLabel.text = "Accept [[c]LB[/c]]";
          if (HasPromptedDpadRequirement == false) {
            JarLoader.DisplayToastMessage("Note: A DPAD controller is required to play missions!");
            HasPromptedDpadRequirement = true;
          }
          break;
      }
      break;
      case ButtonAction.DeclineMission:
      // Flags the back button as busy while the decline prompt is shown; Update clears it when a
      // decline input fires, and the Accept branch clears it too though it never sets it.
      GameManager.Instance.IsBackButtonBusy = true;
      switch (InputManager.Instance.MainController.Type) {
        case InputManager.ButtonMapType.Keyboard:
          SelfLabel.text = "Decline [[c]ESC[/c]]";
          break;
        case InputManager.ButtonMapType.Xbox:
        case InputManager.ButtonMapType.Sony:
        case InputManager.ButtonMapType.Amazon:
          SelfLabel.text = "Decline [[c]RB[/c]]";
          break;
        case InputManager.ButtonMapType.Default:
          SelfLabel.text = "Decline [[c]BACK[/c]]";
          break;
        default:
          SelfLabel.text = "Decline [[c]BACK[/c]]";
          break;
      }
      break;
    }
  }

  void Update() {
    switch (Action) {
      case ButtonAction.AcceptMission:
      // Accept polls only GetLeftBumperButton whatever the controller type, while the label text
      // differs by type.
      if (InputManager.Instance.GetLeftBumperButton()) {
        ParentButtonHandler.OnControllerSelect();
        GameManager.Instance.IsBackButtonBusy = false;
      }

      break;
      case ButtonAction.DeclineMission:
      switch (InputManager.Instance.MainController.Type) {
        case InputManager.ButtonMapType.Keyboard:
          if (InputManager.Instance.GetBackscreenKey()) {
            ParentButtonHandler.OnControllerSelect();
            GameManager.Instance.IsBackButtonBusy = false;
          }
          break;
        case InputManager.ButtonMapType.Xbox:
        case InputManager.ButtonMapType.Sony:
          // Xbox and Sony accept either the right bumper or the back key; every other type accepts
          // only the back key.
          if (InputManager.Instance.GetRightBumperButton() || InputManager.Instance.GetBackscreenKey()) {
            ParentButtonHandler.OnControllerSelect();
            GameManager.Instance.IsBackButtonBusy = false;
          }
          break;
        case InputManager.ButtonMapType.Amazon:
        case InputManager.ButtonMapType.Default:
          if (InputManager.Instance.GetBackscreenKey()) {
            ParentButtonHandler.OnControllerSelect();
            GameManager.Instance.IsBackButtonBusy = false;
          }
          break;
        default:
          if (InputManager.Instance.GetBackscreenKey()) {
            ParentButtonHandler.OnControllerSelect();
            GameManager.Instance.IsBackButtonBusy = false;
          }
          break;
      }
      break;
    }
  }
}
