/*
 * Shows or hides the renderers of all listed UnfreezeOnCollision objects at once; Start shows them
 * because each hides its own renderer in Awake.
 */
using UnityEngine;

public class UnfreezeManager : MonoBehaviour {
  public static UnfreezeManager Instance;
  public UnfreezeOnCollision[] UnfreezeRigidbodies;
  void Awake() {
    Instance = this;
  }

  void Start() {
    ShowAllPhysicalObjects();
  }

  [ContextMenu("PopulateList")]
  public void PopulateList() {
    // Run from the component's context menu in the editor to fill the array from active children.
    UnfreezeRigidbodies = GetComponentsInChildren<UnfreezeOnCollision>();
  }

  public void HideAllPhysicalObjects() {
    foreach (UnfreezeOnCollision _Unfreeze in UnfreezeRigidbodies) {
      _Unfreeze.Hide();
    }
  }

  public void ShowAllPhysicalObjects() {
    foreach (UnfreezeOnCollision _Unfreeze in UnfreezeRigidbodies) {
      _Unfreeze.Show();
    }
  }
}
