using UnityEngine;

/// <summary>
/// Tilt steering: the side tilt of the device against the tilt it had when last calibrated.
/// </summary>
public class AccelerometerManager : MonoBehaviour
{
	public static AccelerometerManager Instance;

	// Full lock at this much sideways gravity (0.5 is about 30 degrees of tilt).
	public float FullSteerTilt = 0.5f;

	Vector3 CalibrationAcceleration;

	void Awake()
	{
		Instance = Instance == null ? this : Instance;
	}

	/// <summary>
	/// The way the device is held now becomes straight ahead.
	/// </summary>
	public void SetCalibrationAngle()
	{
		CalibrationAcceleration = Input.acceleration;
	}

	/// <summary>
	/// -1 (full left) .. 1 (full right).
	/// </summary>
	public float GetTiltSteering()
	{
		return Mathf.Clamp((Input.acceleration.x - CalibrationAcceleration.x) / FullSteerTilt, -1f, 1f);
	}
}
