/*
 * Each frame turns this object about Y toward the active vehicle, keeping its X and Z tilt.
 */
using UnityEngine;

public class BillboardToPlayer : MonoBehaviour {
  void Start() {

  }

  // Update is called once per frame
  void Update() {
    if (VehicleManager.Instance.GetActiveVehicle() != null) {
      Vector2 PlayerDirection = new Vector2(VehicleManager.Instance.GetActiveVehicle().Container.transform.position.x - transform.position.x, VehicleManager.Instance.GetActiveVehicle().Container.transform.position.z - transform.position.z);
      float angle = Mathf.Atan2(PlayerDirection.y, PlayerDirection.x);

      // With the player straight along +X (angle 0) yaw becomes 270, so local forward points away
      // from them and -Z faces them.
      transform.eulerAngles = new Vector3(transform.eulerAngles.x, angle * Mathf.Rad2Deg * -1 + 270, transform.eulerAngles.z);
    }
  }
}
