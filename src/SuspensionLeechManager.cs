/*
 * Holds scene-wide suspension tuning values set in the inspector and registers itself as Instance
 * on Awake. It has no behaviour beyond that.
 */
using UnityEngine;

public class SuspensionLeechManager : MonoBehaviour 
{
	public static SuspensionLeechManager Instance;

	public float fractionMin = 0f;
	public float dampFractionMin = 0f;
	public float fractionMax = 1f;
	public float dampFractionMax = 1f;

	[Header("Global Spring Values")]
	public float springValue = 60000;
	public float lerpValue = 20;
	[Header("Global Dampening Values")]
	public float dampingValue = 26000;
	[Header("Bike Only")]
	public float bikeSpringMultiplier = 40f;
	[Header("Suspension Target Override (0 is off)")]
	public float suspensiontargetOverride=0.5f;
	[Header("Debug (Readonly)")]
	public float percentOfTotalCompresisonMultiplier = 1f;


	public void Awake ()
	{
		Instance = this;
	}


}
