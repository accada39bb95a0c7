// Stand-in for the EVP vehicle physics plugin: a wheel's setup (Wheel) and its state each physics step (WheelData).
using UnityEngine;

namespace EVP
{
	[System.Serializable]
	public class Wheel
	{
		public WheelCollider wheelCollider;
		public Transform wheelTransform;
		public Transform caliperTransform;
		public bool steer;
	}

	public class WheelData
	{
		public Wheel wheel;
		public WheelCollider collider;
		public Transform transform;
		public bool isWheelChildOfCaliper;
		public bool grounded;
		public float suspensionCompression;
	}
}
