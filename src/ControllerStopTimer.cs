using UnityEngine;

public class ControllerStopTimer : MonoBehaviour {
  public static ControllerStopTimer self;

  public float stopTimer;

  /// <summary>
  /// Whether or not the controller is currently deadzoned.
  /// </summary>
  public static bool DoStopController {
    // Returns false when no instance has run Update yet.
    get {
      if (self == null) return false;
      return self.stopTimer > 0.0f;
    }
  }

  /// <summary>
  /// Call this to deadzone the controller for a short period of time.
  /// </summary>
  /// <param name="inValue">The amount of time to deadzone for.</param>
  public static void SetStopTime(float inValue) {
    // Has no effect until an instance has registered itself in Update.
    if (self == null) return;
    self.stopTimer = inValue;
  }

  private void Update() {
    // The instance registers itself every frame instead of in Awake, so the most recent one to
    // update is the one used.
    self = this;

    if (stopTimer <= 0.0f) return;

    stopTimer -= Time.deltaTime;

    // Clamped so that the timer never stays negative.
    if (stopTimer <= 0.0f) {
      stopTimer = 0.0f;
    }
  }
}
