/*
 * Defines a component whose Start and Update do nothing.
 */
using UnityEngine;

public class SittingPos : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}
}
