// Stand-in for the EVP vehicle physics plugin: VehicleDamage (hits add damage, Repair clears it), VehicleAudio and VehicleTireEffects (components the game looks up).
using UnityEngine;

namespace EVP
{
	public class VehicleDamage : MonoBehaviour
	{
		public float damage;

		void OnCollisionEnter (Collision CollisionData)
		{
			damage += CollisionData.relativeVelocity.magnitude;
		}

		public void Repair ()
		{
			damage = 0;
		}
	}

	public class VehicleAudio : MonoBehaviour
	{
	}

	public class VehicleTireEffects : MonoBehaviour
	{
	}
}
