using UnityEngine;
using System;
using System.Reflection;

/// <summary>
/// This class was created to enhance the suspension behaviour on the vehicle controller, it injects different behaviour than the default one,
/// but because we don't have the source for the controller, this was the best way to do it
/// </summary>
public class SuspensionLeech : MonoBehaviour
{	
	//spring curve values
	public AnimationCurve springCurve;
	public float springPreMul = 0.5f;
	public float springPostMul = 0.5f;

	//damping curve values
	public AnimationCurve dampCurvel;
	public float dampingPreMul = 1.24f;
	public float dampingPostMul = 1.24f;

	//just copy and pasted from the vehicle controller
	public bool useOriginalSuspensionFormula;
	public float targetPositionAdjust;

	//debug values
	[Header("Debug (Readonly)")]
	public float[] originalSpringValues;
	public float[] originalDampingValues;
	public float[] originalTargetPositions;
	public bool hasDisabledVehicleController;
	public bool gotInitialArrayValues;
	[Header("Spring/Damp values")]
	public bool debugValues;

	public float premul = 1f;

	//vehiclecontroller
	EVP.VehicleController _cachedVehicleController;
	
	Action delegateAction = () => { };

	public void Awake ()
	{
		RecreateArrays ();
	}

	public void OnEnable ()
	{
		// The controller was disabled by this script, so its OnEnable is invoked through
		// reflection instead.
		if (hasDisabledVehicleController) {
			CallPrivateMethod(cachedVehicleController,"OnEnable");
		}
		RecreateArrays ();
	}

	/// <summary>
	/// Runs only once per component, so later calls cannot overwrite the first captured values with
	/// already modified ones.
	/// </summary>
	public void RecreateArrays ()
	{	
		//other scripts might spazz on us, making us recreate the arrays, which will then fuck
		//up the script, so this fixes it
		if (gotInitialArrayValues)
			return;

		gotInitialArrayValues = true;

		originalSpringValues = new float[cachedVehicleController.wheels.Length];
		originalDampingValues = new float[cachedVehicleController.wheels.Length];
		originalTargetPositions = new float[cachedVehicleController.wheels.Length];
		for (int i = 0; i < cachedVehicleController.wheels.Length; i++) {
			originalSpringValues [i] = cachedVehicleController.wheels[i].wheelCollider.suspensionSpring.spring;
			originalDampingValues [i] = cachedVehicleController.wheels[i].wheelCollider.suspensionSpring.damper;
			originalTargetPositions[i] = cachedVehicleController.wheels[i].wheelCollider.suspensionSpring.targetPosition;
		}
	}

	//performance
	public EVP.VehicleController cachedVehicleController {
		get {
			if (_cachedVehicleController == null)
						_cachedVehicleController = GetComponent<EVP.VehicleController> ();
			return _cachedVehicleController;
		}
	}

	public void uwc ()
	{
		if (!hasDisabledVehicleController)
			return;
				

		for (int i = 0; i < cachedVehicleController.wheelData.Length; i++) {
			WheelCollider col = cachedVehicleController.wheels [i].wheelCollider;
			cachedVehicleController.UpdateWheelCollider (col, true);
		}
	}

	//we handle the suspension here, not the vehicle controller, different suspensions needs different values
	//for different wheels (for example sportsbikes)
	//tricks the original script into thinking it's handling the suspension itself
	public void FixedUpdate ()
	{

		// The first FixedUpdate turns the controller off for good. From then on its update methods
		// run only through these calls.
		if (!hasDisabledVehicleController) {
			hasDisabledVehicleController = true;
			cachedVehicleController.enabled = false;
		}
		

		if (hasDisabledVehicleController) {
			// The controller step must run first so that wheelData compression is current before
			// the springs are rewritten.
			cachedVehicleController.PublicFixedUpdate ();	
			SuspensionFunction ();
		}

	}

	public void Update ()
	{
		if (hasDisabledVehicleController) {
			cachedVehicleController.PublicUpdate();	
		}
	}

	public void SuspensionFunction ()
	{
		for (int i = 0; i < cachedVehicleController.wheelData.Length; i++) {
			WheelCollider col = cachedVehicleController.wheels [i].wheelCollider;
			if (useOriginalSuspensionFormula) {
				UpdateWheelCollider (col);
			} else {
				
				//get relative compression
				JointSpring spring = col.suspensionSpring;
				float CompressionTotal = cachedVehicleController.wheelData [i].suspensionCompression ;
				// Compression is measured relative to the current target position, and that value
				// is the input to both curves.
				float CompressionDelta = CompressionTotal - spring.targetPosition;
				//use curves to set new data
				float targetSpring = springCurve.Evaluate (CompressionDelta) * springPostMul;
				float finalSpring = springPreMul + targetSpring;
				float targetDamper = dampCurvel.Evaluate (CompressionDelta) * dampingPostMul;
				// The damper scales from the original captured damper, while the spring is rebuilt
				// from sprung mass each step.
				float finalDamper = originalDampingValues [i] * (dampingPreMul + targetDamper);

				if (debugValues) {
					Debug.Log ("Compressiondelta " + CompressionDelta);
					Debug.Log ("Spring " + targetSpring + " | " + finalSpring);
					Debug.Log (" Damp " + targetDamper + " | " + finalDamper);
				}

				// Gravity y is negative, so totalForce is the positive weight carried by this
				// wheel.
				float totalForce = -col.sprungMass * Physics.gravity.y;
				float restLength = totalForce / spring.spring;
				// The target position is the static sag as a fraction of suspension travel,
				// clamped to 0..1, minus targetPositionAdjust.
				spring.targetPosition = Mathf.Clamp01 (restLength / col.suspensionDistance) - targetPositionAdjust;

				// Example: 5000 N over 0.2 m travel with finalSpring 1 gives a spring of 25000.
				float springForce = totalForce / col.suspensionDistance * finalSpring;
				if (spring.spring < springForce) {
					spring.spring = springForce;
				}
				spring.spring = springForce;
				spring.damper = finalDamper;

				col.suspensionSpring = spring;

			}
		}

	}

	/// <summary>
	/// Standard formula. The spring is only raised to at least weight / travel, never lowered.
	/// </summary>
	void UpdateWheelCollider (WheelCollider col)
	{
		JointSpring spring = col.suspensionSpring;
		float totalForce = -col.sprungMass * Physics.gravity.y;
		float restLength = totalForce / spring.spring;
		spring.targetPosition = Mathf.Clamp01 (restLength / col.suspensionDistance);

		float springForce = totalForce / col.suspensionDistance;
		if (spring.spring < springForce)
			spring.spring = springForce;
		col.suspensionSpring = spring;
	}

	/// <summary>
	/// Builds a parameterless Action from a public or private instance method. Nothing happens if
	/// no method has that name.
	/// </summary>
	public void CallPrivateMethod (EVP.VehicleController target, string inMethod)
	{
		Type t = target.GetType();

		
		MethodInfo mi = t.GetMethod( inMethod, BindingFlags.Public |
		                              BindingFlags.NonPublic | BindingFlags.Instance );
		if (mi != null) {
			
			delegateAction = (Action)Delegate.CreateDelegate( typeof(Action), target, mi );
			
			delegateAction();
		}
	}
}
