using UnityEngine;

public class FenceCollider : CObject
{	
	/// <summary>
	/// Shared by all fences; every Start clears it.
	/// </summary>
	public static bool pendingHit = false;
	public static int staticActivationCounter = 0;
	public static int staticDeactivationCounter = 0;

	[Header ("Public Members") ]
	public bool isHeavy = false;
	public bool isTree = false;
	//Private Members

	[Header ("Debug (Readonly..)") ]
	public bool debugStateChanges = false;
	public bool isFalling;
	public Rigidbody _myBody;
	public BoxCollider _myColl;
	private MeshFilter myFilter;

	public int publicActivationCounter = 0;
	public int publicDeactivationCounter = 0;

	/// <summary>
	/// Compared with the squared relative speed, so a hit needs more than about 5.5 units per
	/// second.
	/// </summary>
	public float sqrVel = 30f;

	[Header ("FenceColliderEditor stuff (Readonly)") ]
	public Vector3 zpivotLeft = new Vector3(-2.6f, 0.88f, 0.0f);
	public Vector3 zpivotRight = new Vector3(2.6f, 0.88f, 0.0f);
	public Vector3 worldHandleLeft = Vector3.left;
	public Vector3 worldHandleRight=Vector3.right;

	public Vector3 worldPivotLeft
	{
		get { 
			return transform.TransformPoint(zpivotLeft); 
		}
		set { 
			zpivotLeft = transform.InverseTransformPoint(value); 
		}
	}
	
	public Vector3 worldPivotRight
	{
		get { 
			return transform.TransformPoint(zpivotRight); 
		}
		set { 
			zpivotRight = transform.InverseTransformPoint(value); 
		}
	}
	
	public Vector3 localPivotLeft
	{
		get { return zpivotLeft; }
		set { zpivotLeft = value; }
	}

	public Vector3 localPivotRight
	{
		get { return zpivotRight; }
		set { zpivotRight = value; }
	}

	/// <summary>
	/// Returns the first Rigidbody in the parent chain that is not this fence's own body.
	/// </summary>
	public Rigidbody findRigidParent(Transform t) {
		if (t.GetComponent<Rigidbody>() != null && t.GetComponent<Rigidbody>() != _myBody)
			return t.GetComponent<Rigidbody>();
		else if (t.parent != null)
			return findRigidParent(t.parent);
		return null;
	}


	public override void Start()
	{
		// In low quality the fence is switched off and never registers with the manager.
		if (QualityThingie.lowQuality)
		{
			gameObject.SetActive(false);
			return;
		}
		base.Start();
		pendingHit = false;
		if (!isAlwaysEnabled)
		{
			// Runs before _myBody and _myColl are fetched, so that first stateChanged sees them as
			// null.
			CalculateStateChange(false);
			_myBody = GetComponent<Rigidbody>();
			_myColl = GetComponent<BoxCollider>();
			if (_myBody != null)
				_myBody.isKinematic = true;
			if (_myBody != null)
				_myBody.Sleep();
			// Idle fences are triggers, so cars pass through them until the grid turns them on.
			if (_myColl != null)
				_myColl.isTrigger = true;
		}
	}

	public override void UpdateQuality()
	{
		base.UpdateQuality();
	}


	public override void RestoreMe()
	{
		if (_thisTransform != null)
		{
			_thisTransform.position = _startPos;
			_thisTransform.localEulerAngles = _startRotation;
			if (_myColl != null)
				_myColl.isTrigger = true;
			if (_myBody != null)
				_myBody.useGravity = false;
			if (_myBody != null)
				_myBody.constraints = RigidbodyConstraints.FreezeAll;
			isFalling = false;
		}
	}

	public override void stateChanged(bool currVal)
	{
		if (debugStateChanges)
			Debug.Log("CObject " + gameObject + " : State changed to " + currVal) ;
		// A falling fence keeps full physics while visible and is put back at its start when its
		// grid turns off.
		if (isFalling)
		{
			//Yep we're falling. We also have a colider + a rigidbody (we might have been inited without being enabled, so we might always call this..._myColl, etc CAN BE NULL).
			if (_myColl != null)
			_myColl.isTrigger = false;
			if (_myBody != null)
				_myBody.isKinematic = false;
			if (_myBody != null)
				_myBody.useGravity = true;
			if (_myBody != null)
				_myBody.constraints = RigidbodyConstraints.None;

			if (!currVal)
			{
				RestoreMe();
			}
		} else
		{
			if (currVal)
			{
				// Light fences get a Rigidbody when first shown; trees and heavy fences keep
				// whatever body they already have.
				if (!isTree && !isHeavy && _myBody == null) _myBody = gameObject.AddComponent<Rigidbody>();
				if (_myColl != null)
					_myColl.isTrigger = false;
				//No we're not...but if the collider inside has a rigidbody, we need to ensure that
				//the rigidbody has no effect on the transform's position, so freeze position (OH, it might just be static....!!!!!)
				if (_myBody != null)
					_myBody.useGravity = false;
				if (_myBody != null)
					_myBody.constraints = RigidbodyConstraints.FreezeAll;
			} else
			{
				//No we're not...but if the collider inside has a rigidbody, we need to ensure that
				//the rigidbody has no effect on the transform's position, so freeze position (OH, it might just be static....!!!!!)
				if (_myBody != null)
					_myBody.velocity = Vector3.zero;
				if (_myBody != null)
					_myBody.angularVelocity = Vector3.zero;
				if (_myColl != null)
					_myColl.isTrigger = true;
				if (_myBody != null)
					_myBody.useGravity = false;
				if (_myBody != null)
					_myBody.constraints = RigidbodyConstraints.FreezeAll;
			}
		}
		if (_myBody != null)
			_myBody.interpolation = currVal ? RigidbodyInterpolation.Interpolate : RigidbodyInterpolation.None;
	}

	public void OnCollisionEnter(Collision c)
	{
		if (!enabled)
			return;

		if (isFalling)
			return;

		Rigidbody _otherBody = c.gameObject.GetComponent<Rigidbody>();
		if (!isFalling && _otherBody != null)
		{
			bool proceed = false;
			// c cannot be null after GetComponent has been called on it above, so only the speed
			// test matters.
			if (c == null || (c != null && c.relativeVelocity.sqrMagnitude > sqrVel))
			{
				proceed = true;
			}
			if (proceed)
			{
				//Either we're a tree, (and we've been whacked with a high speed shunt), or something has hit us pretty darn hard.
				isFalling = true;

				//We need a rigidbody.
				if (_myBody == null)
					_myBody = gameObject.AddComponent<Rigidbody>();

				//Yep we're falling. We also have a colider + a rigidbody (we might have been inited without being enabled, so we might always call this..._myColl, etc CAN BE NULL).
				if (_myColl != null)
					_myColl.isTrigger = false;
				if (_myBody != null)
					_myBody.useGravity = true;
				if (_myBody != null)
					_myBody.constraints = RigidbodyConstraints.None;
				if (_myBody != null)
					_myBody.isKinematic = false;
				// No null check is needed, since a body was added above if there was none.
				_myBody.interpolation = RigidbodyInterpolation.Interpolate;
				if (isHeavy || isTree) {
					if (_otherBody != null && !_otherBody.isKinematic)
					{
						// Trees and heavy fences halve the speed of the body that hit them,
						// whether a car or another fence.
						_otherBody.velocity = _otherBody.velocity * 0.5f;
					}
				}

				// A small lift so the freed body does not start its fall inside the ground.
				transform.position += Vector3.up * 0.1f;
			}
		}
	}

}
