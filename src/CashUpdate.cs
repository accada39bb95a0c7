/*
 * Each frame, shows the player's cash as currency with two decimals.
 */
using UnityEngine;

public class CashUpdate : MonoBehaviour {
  public UILabel myLabel;

  private void Update() {
    myLabel.text = CashManager.playerCash.ToString("C2");
  }
}
