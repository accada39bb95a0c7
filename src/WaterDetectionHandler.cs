using UnityEngine;

/// <summary>
/// Tells whether this object (the main camera) is below the water surface.
/// </summary>
public class WaterDetectionHandler : MonoBehaviour
{
	public Transform WaterSurface;

	public bool IsInWater
	{
		get { return WaterSurface != null && transform.position.y < WaterSurface.position.y; }
	}
}
