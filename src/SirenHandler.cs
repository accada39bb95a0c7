using UnityEngine;

/// <summary>
/// A vehicle's siren; VehicleData only refers to it.
/// </summary>
public class SirenHandler : MonoBehaviour
{
}
