using UnityEngine;

/// <summary>
/// The hose between the truck and the player on foot; MaxRopeDistance is how far it reaches.
/// </summary>
public class RopeHandler : MonoBehaviour
{
	public static RopeHandler Instance;

	public float MaxRopeDistance = 20f;

	void Awake()
	{
		Instance = Instance == null ? this : Instance;
	}
}
