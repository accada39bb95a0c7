/*
 * Holds inspector references to a vehicle's horn, collider, wheels, handler, rigidbody and
 * hazard-light objects, with no logic of its own.
 */
using UnityEngine;
using System.Collections.Generic;

public class VehicleRefData : MonoBehaviour
{
	public AudioSource HornAudio;
	public GameObject ColliderObj;
	public List<Transform> Wheels = new List<Transform>();
	public AICarHandler CarHandlerScript;
	public Rigidbody Rigidbody;
	public Transform HazardLightsOff;
	public Transform HazardLightsOn;
}
