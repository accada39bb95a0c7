using UnityEngine;

/// <summary>
/// The scene's quality switch: low quality keeps fewer traffic cars and no fences.
/// </summary>
public class QualityThingie : MonoBehaviour
{
	public static bool lowQuality;

	public bool LowQuality;

	void Awake()
	{
		lowQuality = LowQuality;
	}
}
