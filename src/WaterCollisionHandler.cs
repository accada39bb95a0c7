using UnityEngine;

/// <summary>
/// Marks a vehicle that meets water; VehicleHandler only looks it up.
/// </summary>
public class WaterCollisionHandler : MonoBehaviour
{
}
