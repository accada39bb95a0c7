/*
 * Fills the vehicle selection screen from the vehicle, mission and game managers. It shows a
 * header with total miles and jobs, then for each BikeOptions entry its speed, capacity and
 * mileage labels, two stat bars, an unlock hint and the lock overlay. UpdateScreen runs on every
 * enable and is public through Instance for further refreshes. Entry i is paired with
 * VehicleManager.Instance.Vehicles[i], so both lists must share order and Vehicles needs at least
 * as many entries.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BikeSelection {
  public UILabel UnlockMethodLabel;
  public UILabel BottomLabel;
  public GameObject LockOverlay;

  public UILabel TopSpeedValue;
  public UILabel WaterCapacityValue;
  public UILabel MileageValue;

  public UIWidget TopSpeedInnerBar;
  public UIWidget WaterCapacityInnerBar;

  public GameObject BackgroundCar;
}

public class BikeSelectUpdater : MonoBehaviour {
  public static BikeSelectUpdater Instance;

  public List<BikeSelection> BikeOptions = new List<BikeSelection>();

  public UILabel MilesDrivenLabel;

  void Awake() {
    // Keeps the first registered instance; later copies leave Instance unchanged.
    Instance = (Instance == null) ? this : Instance;
  }

  private void OnEnable() {
    UpdateScreen();
    GameManager.Instance.SetIngameBikeSelectFlashState(false);
  }

  public void UpdateScreen() {
    MilesDrivenLabel.text =
      "[FFEE00][b]" + VehicleManager.Instance.TotalDriveDistance.ToString("F2") + "[/b][-] total miles driven\n" +
      "[sup][FFBB00]" + FireMissionManager.Instance.TotalJobsCompleted.ToString() + "[-] total jobs completed[/sup]";

    for (int i = 0; i < BikeOptions.Count; i++) {
      BikeOptions[i].BottomLabel.text = "Unlocked! Tap to drive!";
      VehicleData vehicle = VehicleManager.Instance.Vehicles[i];
      float topSpeed = vehicle.CarScript.GetMaxSpeed();
      float capacity = vehicle.WaterCapacity;
      float mileage = vehicle.Mileage;

      BikeOptions[i].TopSpeedValue.text = Mathf.RoundToInt(topSpeed).ToString() + " MPH";
      // Capacity is scaled by 758 and rounded for display, e.g. 0.5 shows as 379BHP.
      BikeOptions[i].WaterCapacityValue.text = Mathf.RoundToInt(capacity * 758) + "BHP";
      BikeOptions[i].MileageValue.text = mileage.ToString("F2") + " mi";

      // The inner bar's right edge is anchored at topSpeed/150 of its parent, so 75 MPH fills
      // half; the capacity bar below uses the raw capacity as that fraction.
      BikeOptions[i].TopSpeedInnerBar.rightAnchor.Set(topSpeed / 150.0f, 0);
      BikeOptions[i].TopSpeedInnerBar.ResetAndUpdateAnchors();

      BikeOptions[i].WaterCapacityInnerBar.rightAnchor.Set(capacity, 0);
      BikeOptions[i].WaterCapacityInnerBar.ResetAndUpdateAnchors();

      // Only the first unmet requirement, checked in this order, is shown.
      if (VehicleManager.Instance.HasEnoughCash(i) == false) {
        BikeOptions[i].UnlockMethodLabel.text = "[b]EARN[33FF33] $300[-] OR [FFFF00]TAP TO UNLOCK![-][/b]";
      }
      else if (VehicleManager.Instance.HasEnoughMiles(i) == false) {
        BikeOptions[i].UnlockMethodLabel.text = "[b][33FF33]DRIVE " + VehicleManager.Instance.MilesNeededVehicle(i).ToString("F2") + "MILES[-] OR [FFFF00]TAP TO UNLOCK![-][/b]";
      }
      else if (VehicleManager.Instance.HasEnoughJobs(i) == false) {
        BikeOptions[i].UnlockMethodLabel.text = "[b][33FF33]COMPLETE " + VehicleManager.Instance.JobsNeededVehicle(i).ToString() + " JOBS[-] OR [FFFF00]TAP TO UNLOCK![-][/b]";
      }
      else if (VehicleManager.Instance.HasNeededProStatus(i) == false) {
        BikeOptions[i].UnlockMethodLabel.text = "[b][FFFF00]UPGRADE TO PRO & UNLOCK ALL VEHICLES![-][/b]";
      }
      else {
        BikeOptions[i].UnlockMethodLabel.text = "[b][33FF33]Locked![-][/b]";
      }


      if (BikeOptions[i].LockOverlay != null) {
        if (VehicleManager.Instance.CanUseVehicle(i) == false) {
          BikeOptions[i].LockOverlay.SetActive(true);
          BikeOptions[i].BackgroundCar.SetActive(false);
        }
        else {
          BikeOptions[i].LockOverlay.SetActive(false);
          BikeOptions[i].BackgroundCar.SetActive(true);
        }
      }
    }
  }
}
