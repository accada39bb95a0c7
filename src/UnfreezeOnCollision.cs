/*
 * Keeps a physics prop frozen in place until a collider tagged Player hits it, then releases it to
 * gravity; ResetObj puts a released prop back at its spawn pose and freezes it again. While still
 * frozen, the prop turns off its collider and goes kinematic when no camera sees it, and turns
 * them back on when seen.
 */
using UnityEngine;

public class UnfreezeOnCollision : MonoBehaviour {
  private Rigidbody SelfRigidbody;
  private Renderer SelfRenderer;
  private Collider SelfCollider;

  private Vector3 SpawnPosition;
  private Quaternion SpawnRotation;

  private bool HasTriggered;

  private void Awake() {
    SelfRigidbody = GetComponent<Rigidbody>();
    SelfRenderer = GetComponent<Renderer>();
    SelfCollider = GetComponent<Collider>();

    SpawnPosition = transform.position;
    SpawnRotation = transform.rotation;

    Hide();
    // The init call freezes without moving the object and lowers solver iterations to 1; the
    // OnEnable reset that follows Awake does nothing since HasTriggered is still false.
    ResetObj(true);
  }

  public void ResetObj(bool InitCall = false) {
    if (HasTriggered || InitCall) {
      HasTriggered = false;

      SelfRigidbody.useGravity = false;
      SelfRigidbody.constraints = RigidbodyConstraints.FreezeAll;

      if (InitCall == false) {
        transform.position = SpawnPosition;
        transform.rotation = SpawnRotation;
      }
      else {
        SelfRigidbody.solverIterations = 1;
        SelfRigidbody.solverVelocityIterations = 1;
      }

      SelfRigidbody.Sleep();
    }
  }

  private void OnEnable() {
    ResetObj();
  }

  private void OnCollisionEnter(Collision Obj) {
    // HasTriggered makes only the first Player contact release the body.
    if (HasTriggered == false && Obj.collider.CompareTag("Player")) {
      SelfRigidbody.constraints = RigidbodyConstraints.None;
      SelfRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
      SelfRigidbody.useGravity = true;

      HasTriggered = true;
    }
  }

  private void OnBecameVisible() {
    if (HasTriggered == false) {
      SelfRigidbody.detectCollisions = true;
      SelfCollider.enabled = true;
      SelfRigidbody.isKinematic = false;
    }
    else {
      SelfRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
    }
  }

  private void OnBecameInvisible() {
    if (HasTriggered == false) {
      SelfRigidbody.detectCollisions = false;
      SelfCollider.enabled = false;
      SelfRigidbody.isKinematic = true;
    }
    else {
      SelfRigidbody.interpolation = RigidbodyInterpolation.None;
    }
  }

  public void Hide() {
    SelfRenderer.enabled = false;
  }

  public void Show() {
    SelfRenderer.enabled = true;
  }
}
