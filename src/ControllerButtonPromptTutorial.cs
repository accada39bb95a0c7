/*
 * On enable, swaps the [KEY] placeholder in this label's own text for the button that matches the
 * main controller's type and this prompt's action. The three get-in/get-out prompts share one
 * button set and the hose prompt another; a controller type not listed leaves the placeholder as
 * is.
 */
using UnityEngine;

public class ControllerButtonPromptTutorial : MonoBehaviour {
  public enum PromptType {
    GetOut,
    TurnOnHose,
    GetBackInPass,
    GetBackInFail
  }

  UILabel SelfLabel;

  public PromptType Type;

  void Awake() {
    SelfLabel = GetComponent<UILabel>();
  }

  /// <summary>
  /// Replace rewrites the stored text, so once the placeholder is gone later enables change
  /// nothing, even if the controller type differs.
  /// </summary>
  private void OnEnable() {
    switch (Type) {
      case PromptType.GetOut:
      case PromptType.GetBackInFail:
      case PromptType.GetBackInPass:
      // Default shows both a controller button name and the keyboard key, e.g. BTN_TOP or C.
      switch (InputManager.Instance.MainController.Type) {
        case InputManager.ButtonMapType.Keyboard:
          SelfLabel.text = SelfLabel.text.Replace("[KEY]", "[[c]C[/c]]");
          break;
        case InputManager.ButtonMapType.Xbox:
          SelfLabel.text = SelfLabel.text.Replace("[KEY]", "[[c]Y[/c]]");
          break;
        case InputManager.ButtonMapType.Sony:
          SelfLabel.text = SelfLabel.text.Replace("[KEY]", "[[c]TRIANGLE[/c]]");
          break;
        case InputManager.ButtonMapType.Amazon:
          SelfLabel.text = SelfLabel.text.Replace("[KEY]", "[[c]Y[/c]]");
          break;
        case InputManager.ButtonMapType.Default:
          SelfLabel.text = SelfLabel.text.Replace("[KEY]", "[[c]BTN_TOP or C[/c]]");
          break;
      }
      break;
      case PromptType.TurnOnHose:
      switch (InputManager.Instance.MainController.Type) {
        case InputManager.ButtonMapType.Keyboard:
          SelfLabel.text = SelfLabel.text.Replace("[KEY]", "[[c]Q[/c]]");
          break;
        case InputManager.ButtonMapType.Xbox:
        SelfLabel.text = SelfLabel.text.Replace("[KEY]", "[[c]B[/c]]");
        break;
        case InputManager.ButtonMapType.Sony:
        SelfLabel.text = SelfLabel.text.Replace("[KEY]", "[[c]CIRCLE[/c]]");
        break;
        case InputManager.ButtonMapType.Amazon:
        SelfLabel.text = SelfLabel.text.Replace("[KEY]", "[[c]B[/c]]");
        break;
        case InputManager.ButtonMapType.Default:
        SelfLabel.text = SelfLabel.text.Replace("[KEY]", "[[c]BTN_RIGHT or Q[/c]]");
        break;
      }
      break;
    }
  }
}
