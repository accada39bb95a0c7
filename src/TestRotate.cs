using UnityEngine;

/// <summary>
/// Spins the object around its local Y axis at 'whatever' degrees per second.
/// </summary>
public class TestRotate : MonoBehaviour {

    public float whatever = 12.0f;

	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        transform.localEulerAngles += Vector3.up * whatever * Time.deltaTime;
	}
}
