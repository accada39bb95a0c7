using UnityEngine;

/// <summary>
/// The vehicle's fuel (0 to 1) and the fuel and water bars, which Pro hides.
/// </summary>
public class FuelManager : MonoBehaviour
{
	public static FuelManager Instance;

	public GameObject FuelContainer;
	public GameObject WaterbarContainer;

	public float Fuel = 1f;
	public float MinFuel = 0.5f;

	void Awake()
	{
		Instance = Instance == null ? this : Instance;
	}

	/// <summary>
	/// Tops the fuel up to at least MinFuel (given after an interstitial on entering the game).
	/// </summary>
	public void SetMinFuel()
	{
		Fuel = Mathf.Max(Fuel, MinFuel);
	}
}
