/*
 * Gives world objects visibility that CObjectManager's grid pass switches on and off. Start
 * registers the object with the manager and caches its transform, start pose, rigidbody and
 * renderer. The manager then calls CalculateStateChange with the state of the object's cell: every
 * frame for dynamic objects, and only when the cell changes for static ones. Tick runs on enabled
 * dynamic objects and on always-enabled ones. CalculateStateChange combines the cell state with
 * isAlwaysEnabled, and with secondaryCheck for dynamic objects, keeps the renderer in step, and on
 * a change updates the shared recentlyActiveDynamicObjects list before calling stateChanged.
 */
using UnityEngine;
using System.Collections.Generic;

//
//
//  Special object - it
//  efficiently disables itself
//  according to screen location
//
//

public class CObject : MonoBehaviour
{
	/// <summary>
	/// Shared by every instance: each setInitialValues call overwrites both values, so they hold
	/// the x and z of the last object initialised.
	/// </summary>
	public static float myLastX = 0;
	public static float myLastZ = 0;
	/// <summary>
	/// Dynamic objects that their last state change enabled; CalculateStateChange adds and removes
	/// them, and actveMoverCount prunes destroyed entries.
	/// </summary>
	public static List<CObject> recentlyActiveDynamicObjects = new List<CObject>();
	/// <summary>
	/// A squared distance, so s_isNearPlayer's radius is 40 units: 40*40 = 1600 is compared against
	/// sqrMagnitude.
	/// </summary>
	public static float _nearPlayerCutoff = 40 * 40;
	public static float _dvNearDistance = 68f;


	//Debug readonlys
	[Header ("Tick every frame, or always.") ]
	public bool isDynamicObject = false;
	public bool isAlwaysEnabled = false;
	[Header ("Is it a collectable object?") ]
	public bool isCollectable;

	[Header ("Spin around and look all fancy?") ]
	public bool isSpinner;

	[Header ("Debug (Readonly)") ]
	public Transform _thisTransform;
	public Vector3 _startPos = Vector3.zero;
	public Vector3 _startRotation = Vector3.zero;
	public Rigidbody _body;
	public Renderer _renderer;
	protected bool _currentlyEnabled;
	protected bool _previouslyEnabled;
	public int myGridValue = -1;
	public int originalGridValue = -1;
	public float _spinValue = 0.0f;
	public float lowBoundX = -1;
	public float highBoundX = -1;
	public float lowBoundY = 1;
	public float highBoundY = 1;
	public float _hideTime = -1;

	public enum PickupState
	{
		state_ready = 0,
		state_regenerating = 1,
		state_fan_spinning = 2
	}
	PickupState _state;

	public PickupState m_state
	{
		get { return _state; }
		set { _state = value; }
	}

	public bool currentlyEnabled
	{
		get { return _currentlyEnabled || isAlwaysEnabled; }
	}

	bool isFirstStateChange = true;

	public static void ResetRecentlyActiveDynamicObjects()
	{
		// Allocates a new list only when the old one is null or non-empty, because
		// CObjectManager.Update calls this every frame while visibility is off.
		if (recentlyActiveDynamicObjects == null || recentlyActiveDynamicObjects.Count > 0)
		{
			recentlyActiveDynamicObjects = new List<CObject>();
		}
	}

	public static int actveMoverCount
	{
		get
		{
			// Walks backwards so RemoveAt never shifts an entry that is still to be visited;
			// destroyed Unity objects compare equal to null and are dropped.
			for (int i = recentlyActiveDynamicObjects.Count -1; i > -1; --i)
			{
				if (recentlyActiveDynamicObjects[i] == null)
				{
					recentlyActiveDynamicObjects.RemoveAt(i);
				}
			}
			return recentlyActiveDynamicObjects.Count;
		}
	}




	public static bool s_isNearPlayer(Transform inTransform)
	{

		if (inTransform != null && CObjectManager.Instance.calculatevisibility)
		{
			// Compares against the camera position the manager stored in its last Update, not the
			// live position.
			if ((inTransform.position - CObjectManager.Instance.lastPlayerPosition).sqrMagnitude < _nearPlayerCutoff)
			{
				return true;
			}
		}
		
		return false;
	}


	// Use this for initialization
	public virtual void Start()
	{

		CObjectManager.Instance.RegisterObject(this);
		setInitialValues();
		if (_body != null)
		{
			_body.Sleep();
		}
	}

	public void setInitialValues()
	{
		_thisTransform = transform;
		_startPos = _thisTransform.position;
		_startRotation = _thisTransform.localEulerAngles;
		_state = m_state;
		_body = GetComponent<Rigidbody>();
		myLastX = _thisTransform.position.x;
		myLastZ = _thisTransform.position.z;
		_renderer = GetComponent<Renderer>();
	}

	
	// Update is called once per frame
	public virtual void Tick()
	{
		if (isSpinner)
		{
			_spinValue += Time.deltaTime;
			
			// Bobs between 0 and 0.25 units above the start position, using the absolute value of
			// the sine, and swings the yaw by up to 50 degrees either way at a different rate.
			_thisTransform.localPosition = _startPos + new Vector3(0, Mathf.Abs(Mathf.Sin(_spinValue * 2.1f))*(0.25f) , 0);
			_thisTransform.localEulerAngles = _startRotation + new Vector3(0, Mathf.Sin(_spinValue * 2.4486f) * 50, 0);
		}
	}

	public virtual bool CalculateStateChange(bool inVal, bool doDebug = false)
	{	
		_previouslyEnabled = _currentlyEnabled;
		bool startedAs = _currentlyEnabled;

		if (isDynamicObject)
		{
			// Dynamic objects also need secondaryCheck to pass; isAlwaysEnabled overrides both
			// conditions.
			_currentlyEnabled = isAlwaysEnabled || (inVal && secondaryCheck());
		} else
		{
			_currentlyEnabled = isAlwaysEnabled || inVal;
		}

		if (_renderer != null && _renderer.enabled != currentlyEnabled)
		{
			_renderer.enabled = _currentlyEnabled;
		}

		// isFirstStateChange forces the first call through, so stateChanged runs once even when
		// the computed state equals the initial false.
		if ((startedAs != _currentlyEnabled) || isFirstStateChange)
		{
			isFirstStateChange = false;
            
            if (isDynamicObject)
            {
                if (_currentlyEnabled)
                {
                    if (!recentlyActiveDynamicObjects.Contains(this))
                    {
                        recentlyActiveDynamicObjects.Add(this);
                    }
                }
                else
                {
                    if (recentlyActiveDynamicObjects.Contains(this))
                    {
                        recentlyActiveDynamicObjects.Remove(this);
                    }
                }
            }

			stateChanged(_currentlyEnabled);
		}	
		return _currentlyEnabled;
	}

	protected virtual bool secondaryCheck()
	{
		return true;
	}


	/// <summary>
	/// When there is no renderer, the whole GameObject is deactivated instead of only hidden.
	/// </summary>
	public virtual void stateChanged(bool currVal)
	{
		if (_renderer != null)
		{
			if (currVal != _renderer.enabled)
			{
				_renderer.enabled = currVal;
			}
		} else
		{
            gameObject.SetActive(currVal);
		}
	}

	public virtual void ResetObject()
	{

	}

	public virtual void RestoreMe()
	{

	}

	public virtual void UpdateQuality()
	{

	}

}
