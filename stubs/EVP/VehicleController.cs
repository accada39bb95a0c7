// Stand-in for the EVP vehicle physics plugin: VehicleController, plain kinematics that move its Rigidbody from the driving inputs, with rolling resistance and a turn that the tyres' grip holds to about 1 g sideways.
using UnityEngine;

namespace EVP
{
	public class VehicleController : MonoBehaviour
	{
		public Wheel[] wheels = new Wheel[0];
		public WheelData[] wheelData = new WheelData[0];

		public float maxSpeedForward = 27.78f;
		public float maxSpeedReverse = 12f;
		public float maxDriveForce = 2000f;
		public float maxBrakeForce = 3000f;
		public float maxSteerAngle = 35f;
		public float wheelBase = 2.5f;

		public float throttleInput;
		public float steerInput;
		public float brakeInput;
		public float handbrakeInput;

		// Metres per second along the vehicle's forward direction.
		public float speed { get; private set; }

		// Metres per second lost each second while coasting.
		const float RollingDeceleration = 3f;

		Rigidbody m_Rigidbody;

		void OnEnable ()
		{
			m_Rigidbody = GetComponent<Rigidbody>();
			wheelData = new WheelData[wheels.Length];
			for (int i = 0; i < wheels.Length; i++)
			{
				WheelData Data = new WheelData();
				Data.collider = wheels[i].wheelCollider;
				wheelData[i] = Data;
			}
		}

		void FixedUpdate ()
		{
			PublicFixedUpdate();
		}

		void Update ()
		{
			PublicUpdate();
		}

		public void PublicFixedUpdate ()
		{
			if (m_Rigidbody == null)
			{
				return;
			}
			float Dt = Time.fixedDeltaTime;
			float Mass = Mathf.Max(m_Rigidbody.mass, 1f);
			Vector3 Forward = transform.forward;
			Vector3 Velocity = m_Rigidbody.velocity;
			float Speed = Vector3.Dot(Velocity, Forward);

			// Throttle pushes forward up to maxSpeedForward; negative throttle reverses up to maxSpeedReverse.
			float Throttle = Mathf.Clamp(throttleInput, -1f, 1f);
			float Accel = Throttle * maxDriveForce / Mass * Dt;
			if (Throttle > 0 && Speed < maxSpeedForward)
			{
				Speed = Mathf.Min(Speed + Accel, maxSpeedForward);
			}
			else if (Throttle < 0 && Speed > -maxSpeedReverse)
			{
				Speed = Mathf.Max(Speed + Accel, -maxSpeedReverse);
			}
			Speed = Mathf.Clamp(Speed, -maxSpeedReverse, maxSpeedForward);

			// Brakes, and rolling resistance when there is no throttle, slow the car towards a stop.
			float Brake = (Mathf.Clamp01(Mathf.Max(brakeInput, handbrakeInput)) * maxBrakeForce / Mass + (Throttle == 0 ? RollingDeceleration : 0f)) * Dt;
			Speed = Speed > 0 ? Mathf.Max(Speed - Brake, 0f) : Mathf.Min(Speed + Brake, 0f);

			// Wheels hold the car sideways: the velocity follows the heading, vertical motion is kept.
			m_Rigidbody.velocity = Forward * Speed + Vector3.up * Velocity.y;
			speed = Speed;

			// Turn rate of a car with this wheelbase and front wheel angle, held by the tyres' grip to g / speed (about 1 g sideways).
			float SteerAngle = Mathf.Clamp(steerInput, -1f, 1f) * maxSteerAngle;
			float MaxYawRate = -Physics.gravity.y / Mathf.Max(Mathf.Abs(Speed), 0.01f);
			float YawDegrees = Mathf.Clamp(Speed * Mathf.Tan(SteerAngle * Mathf.Deg2Rad) / wheelBase, -MaxYawRate, MaxYawRate) * Mathf.Rad2Deg * Dt;
			transform.rotation = Quaternion.Euler(0, YawDegrees, 0) * transform.rotation;

			int Mask = ~(1 << gameObject.layer);
			for (int i = 0; i < wheelData.Length; i++)
			{
				WheelCollider Col = wheelData[i].collider;
				if (Col == null)
				{
					continue;
				}
				RaycastHit Hit;
				float Reach = Col.suspensionDistance + Col.radius;
				Vector3 Origin = Col.transform.position;
				wheelData[i].grounded = Physics.Raycast(Origin, -transform.up, out Hit, Reach, Mask);
				wheelData[i].suspensionCompression = wheelData[i].grounded
					? Mathf.Clamp01(1f - (Vector3.Distance(Origin, Hit.point) - Col.radius) / Mathf.Max(Col.suspensionDistance, 0.001f))
					: 0f;
				Col.sprungMass = m_Rigidbody.mass / wheelData.Length;
				UpdateWheelCollider(Col, false);
			}
		}

		// Steered wheels turn with the steering input.
		public void PublicUpdate ()
		{
			for (int i = 0; i < wheels.Length; i++)
			{
				if (wheels[i].steer && wheels[i].wheelTransform != null)
				{
					Vector3 Angles = wheels[i].wheelTransform.localEulerAngles;
					wheels[i].wheelTransform.localEulerAngles = new Vector3(Angles.x, Mathf.Clamp(steerInput, -1f, 1f) * maxSteerAngle, Angles.z);
				}
			}
		}

		// The spring carries the wheel's sprung weight over the suspension travel; forced sets it, otherwise it is only raised.
		public void UpdateWheelCollider (WheelCollider col, bool force)
		{
			float TotalForce = -col.sprungMass * Physics.gravity.y;
			if (TotalForce <= 0 || col.suspensionDistance <= 0)
			{
				return;
			}
			JointSpring Spring = col.suspensionSpring;
			float SpringForce = TotalForce / col.suspensionDistance;
			if (force || Spring.spring < SpringForce)
			{
				Spring.spring = SpringForce;
			}
			Spring.targetPosition = Mathf.Clamp01(TotalForce / Spring.spring / col.suspensionDistance);
			col.suspensionSpring = Spring;
		}
	}
}
