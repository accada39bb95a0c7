/*
 * Splits a rectangular map into numHorizontalGridSections by numVerticalGridSections cells on the
 * x/z plane, and files each registered CObject into an always-enabled list or into its cell's
 * static or dynamic list. Each Update finds the camera's cell and two cells along its forward
 * direction, refreshes a countdown timer for every cell near them, and lets the timers of all
 * other cells run down. EnableGrid then passes each cell's state to its objects.
 * getGridForPosition also writes the cell coordinates and bounds it finds into static fields,
 * which RegisterObject reads right after calling it.
 */
using UnityEngine;
using System.Collections.Generic;

//
//
//  Special object manager - it
//  efficiently manages CObject instances
//  which disable according to screen location
//
//
//
//

public class CObjectManager : MonoBehaviour {

	/// <summary>
	/// Assigned by InitialiseGrids; CObject reads it for registration and for s_isNearPlayer.
	/// </summary>
	public static CObjectManager Instance;
	public static int carGrid = 0;
	bool Initialised = false;

	/// <summary>
	/// Outputs of the most recent getGridForPosition call, valid only until the next call.
	/// </summary>
	public static int lastGridIndex = 0;
	public static int lastGridX = 0;
	public static int lastGridY = 0;
	public static float lastLowBoundX = -1;
	public static float lastHighBoundX = 1;
	public static float lastLowBoundY = -1;
	public static float lastHighBoundY = 1;

	public static bool xPlusValid = false;
	public static bool xMinusValid = false;
	public static bool yPlusValid = false;
	public static bool yMinusValid = false;


	[Header ("Map Size") ]
	public float mapLeft = -2000.0f;
	public float mapTop = -2000.0f;
	public float mapWidth = 4000.0f;
	public float mapHeight = 4000.0f;

	[Header ("How many grid sections?") ]
	[Tooltip("Tune this to your map: Too many means a lot of overhead. Too few means lots of stuff drawn at once")]
	public int numHorizontalGridSections = 24;
	public int numVerticalGridSections = 24;

	[Header ("How far does the cam look ahead?") ]
	[Header(" (affects how many grid sections are viewable)") ]
	public float camDistance = 40.0f;

	[Header("How long does a grid section stay active when viewed?")]
	public float gridTime = 2.88f;

	[Header ("This can be enabled during menus for performance for example")]
	public bool calculatevisibility = true;

	[Header ("Testing") ]
	public bool disableEverything;
	public bool debugEverything;
	public bool mustRefreshGrids = false;

	[Header ("Debug (Readonly)") ]
	public List<CObject> alwaysEnabledObjects = new List<CObject>();
	/// <summary>
	/// Indexed by cell index y * numHorizontalGridSections + x; dynamicObjects, gridTimes and
	/// gridInitialised use the same index.
	/// </summary>
	public List<List<CObject>> staticObjects = new List<List<CObject>>();
	public List<List<CObject>> dynamicObjects = new List<List<CObject>>();
	/// <summary>
	/// Per-cell seconds left active: -1 means never activated, 0 means expired, and a value above 0
	/// means active.
	/// </summary>
	public List<float> gridTimes = new List<float>();
	List<bool> gridInitialised = new List<bool>();
	public List<int> activeGridSections = new List<int>();
	public bool drawGrids;
    public Vector3 lastPlayerPosition = Vector3.zero;

	//Precalcs
	List<float> xFractions = new List<float>();
	List<float> yFractions = new List<float>();
	List<float> xAbsolute = new List<float>();
	List<float> yAbsolute = new List<float>();
	public float lastPlayerX;
	public float lastPlayerZ;

	private void Awake()
	{
		InitialiseGrids(true);
	}

	//Increase this as much as possible without hitting 100% CPU.
    public int numActiveGrids
    {
        get
        {
            int _foundActive = 0;
            for (int i = 0; i < gridTimes.Count; ++i)
            {
                if (gridTimes[i] > 0)
                {
                    _foundActive++;
                }
            }
            return _foundActive;
        }
    }

    public int numGrids
    {
        get { return gridTimes.Count; }
    }

	public void RefreshVisibleGrids()
	{
		mustRefreshGrids = true;
	}

	void EnableGrid(int inGrid, bool inState, bool doTick = false, bool gridStateChanged = false)
	{
		// Objects whose cell index is -1 have no cell to update.
		if (inGrid == -1 || inGrid > staticObjects.Count)
			return;
	
		// Dynamic objects are re-evaluated on every call, so in a cell that drops out of the
		// enabled set they are disabled at once, even while the cell's timer is still above zero.
		List<CObject> a = dynamicObjects[inGrid];		
        //Do dynamic objects
        //(a) Every frame - but only if they're not about to be immediately disabled :(
        for (int i = 0; i < a.Count; ++i)
		{
			// After RemoveAt the element that shifted into slot i is visited next.
			if (a[i] == null) {
				a.RemoveAt(i--);
				continue;
			}
			bool actualEnableState = a[i].CalculateStateChange(inState); 

			//Did something just get disabled inside an active grid due to speed throttling?
			if (!inState)
			{
				// ResetObject runs only on the frame the cell's state changes, not on every frame
				// the object is disabled.
				if (!actualEnableState && gridStateChanged)
				{
					//..then we must reset the object.
					a[i].ResetObject();
				}
			}
			if (calculatevisibility && doTick && actualEnableState)
			{
				//we're just about to be disabled....so we don't need to tick, ha?
				//....Careful here: CalculateStateChange() only works if this returns 
				//a valid result first!
				a[i].Tick();
			}
		}
        
        //(b) Do static objects but only if they need their states changing
        if (gridStateChanged)
		{
			List<CObject> b = staticObjects[inGrid];
			for (int i = 0; i < b.Count; ++i)
			{
				if (b[i] == null) {
					b.RemoveAt(i--);
					continue;
				}
				b[i].CalculateStateChange(inState, true);            
			}
		}		
		gridInitialised[inGrid]=true;
	}

	// Update is called once per frame
	public void Update()
	{
		// Camera position is stored only while visibility is calculated, so lastPlayerPosition
		// keeps its old value while visibility is off.
		Camera _mainCam = CameraManager.Instance.MainCamera;

		if (calculatevisibility && _mainCam)
		{
			lastPlayerX = _mainCam.transform.position.x;
			lastPlayerZ = _mainCam.transform.position.z;
            lastPlayerPosition = _mainCam.transform.position;
		} else if (!calculatevisibility)
		{
			CObject.ResetRecentlyActiveDynamicObjects();
		}


		if (calculatevisibility)
		{
			for (int i = alwaysEnabledObjects.Count -1; i >= 0; --i)
			{
				if (alwaysEnabledObjects[i] != null)
				{
					alwaysEnabledObjects[i].Tick();
				}
			}
		}

		if (_mainCam && !disableEverything)
		{
			
			Vector3 _orig = _mainCam.transform.position;
			Vector3 _dir = _mainCam.transform.forward;
			carGrid = getGridForPosition(lastPlayerX, lastPlayerZ);
			int gridAhead = getGridForPosition(_orig + (_dir * camDistance));
			int gridFarAhead = getGridForPosition(_orig + (_dir * camDistance * 2));

			for (int i = 0; i < gridTimes.Count; ++i)
			{
				bool enable = false;

				// Index distance below 2 covers the cell and its left and right neighbours; in the
				// flattened index a cell at the end of a row also counts the first cell of the
				// next row.
				if (Mathf.Abs(i - carGrid) < 2)
				{
					enable = true;
				}
				if (!enable && i == gridFarAhead)
				{
					enable = true;
				}
				if (!enable && i == gridAhead)
				{
					enable = true;
				}
				// Cells one row up and one row down, plus or minus one column. With 24 sections
				// per row and carGrid 50, this test and the next enable 73 to 75 and 25 to 27, in
				// addition to 49 to 51.
				if (!enable && Mathf.Abs(i - numHorizontalGridSections - carGrid) < 2) 
				{
					enable = true;
				}
				if (!enable && Mathf.Abs(i + numHorizontalGridSections - carGrid) < 2)
				{
					enable = true;
				}

				if (i == carGrid)
				{
					enable = true;
				}

				bool wasActiveBefore = gridTimes[i] > 0;
				bool gridStateChanged = false;

				if (!enable)
				{
					// A cell outside the enabled set counts down and reports a state change only
					// on the frame its timer reaches zero.
					if (gridTimes[i] > 0)
					{
						gridTimes[i] -= Time.deltaTime;
						if (gridTimes[i] <= 0)
						{
							gridTimes[i] = 0;
							gridStateChanged = true;
						}
					}
					enable = false;
				} else
				{
					
					if (!wasActiveBefore)
					{
						gridStateChanged = true;
					}				
					// Refreshed to 2.28 seconds on every frame the cell is wanted.
					gridTimes[i] = 2.28f;
				}

				if (debugEverything)
				{
					gridTimes[i] = 8;
					enable = true;
				}

				// A pending refresh makes every cell re-evaluate its static objects this frame.
				if (mustRefreshGrids) gridStateChanged = true;
				EnableGrid(i, enable, enable, gridStateChanged);
			}
		}

		// Cleared every frame, even when no camera is available, so a request only affects the
		// pass of the same frame.
		mustRefreshGrids = false;
	}


	public void MoveObjectToGrid(CObject inObject, int newGrid = -1) {

		if (inObject == null)
			return;

		// Objects without a valid cell return here, unless they are always enabled.
		if (inObject.myGridValue == -1 || inObject.myGridValue >= staticObjects.Count)
			if (!inObject.isAlwaysEnabled)
				return;

		if (!inObject.isAlwaysEnabled)
		{		
			if (staticObjects[inObject.myGridValue] != null)
				staticObjects[inObject.myGridValue].Remove(inObject);
			if (dynamicObjects[inObject.myGridValue].Contains(inObject))
				dynamicObjects[inObject.myGridValue].Remove(inObject);
		}
		// A grid of -1 marks the object always enabled and registers it, which adds it to
		// alwaysEnabledObjects.
		if (newGrid == -1) {
			//always enabled!
			inObject.isAlwaysEnabled = true;
			RegisterObject(inObject);
		} else
		{
			inObject.myGridValue = newGrid;
			mustRefreshGrids = true;
			if (!inObject.isDynamicObject)
			{
				staticObjects[newGrid].Add(inObject);			
			} else
			{
				dynamicObjects[newGrid].Add(inObject);
			}	
		}
	}

	public void UpdateObjectQuality()
	{
		if (!Application.isPlaying)
			return;
        // Only static objects are visited here and in RestoreAllObjects.
        for (int i = 0; i < staticObjects.Count; ++i)
        {
            for (int j = 0; j < staticObjects[i].Count; ++j)
            {
                staticObjects[i][j].UpdateQuality();
            }
        }
	}

	public void RestoreAllObjects()
	{
		for (int i = 0; i < staticObjects.Count; ++i)
		{
			for (int j = 0; j < staticObjects[i].Count; ++j)
			{
				staticObjects[i][j].RestoreMe();
			}
		}
	}

	public void DestroyEverything()
	{
		DestroyArrayContents(alwaysEnabledObjects);
		for (int i = 0; i < staticObjects.Count; ++i)
		{
			DestroyArrayContents(staticObjects[i]);
		}
		for (int i = 0; i < dynamicObjects.Count; ++i)
		{
			DestroyArrayContents(dynamicObjects[i]);
		}
	}

	static void DestroyArrayContents(List<CObject> inArray)
	{
		// Walks backwards so removals don't skip entries; null entries stay in the list.
		for (int i = inArray.Count - 1; i >= 0; --i)
		{
			CObject _c = inArray[i];
			if (_c != null)
			{
				inArray.RemoveAt(i);
				DestroyImmediate(_c.gameObject);
			}
		}
	}

	public void InitialiseGrids(bool force = false)
	{
		// Awake passes force, so the grids are always rebuilt there; other methods call this
		// lazily when they run before Awake.
		if (Initialised && !force) return;

		Initialised = true;
		Instance = this;
		staticObjects = new List<List<CObject>>();
		dynamicObjects = new List<List<CObject>>();
		gridTimes = new List<float>();
		gridInitialised = new List<bool>();
		alwaysEnabledObjects = new List<CObject>();
		activeGridSections = new List<int>();

		for (int i = 0; i < size; ++i)
		{
			staticObjects.Add(new List<CObject>());
			dynamicObjects.Add(new List<CObject>());
			// Timers start at -1, so the first time the camera reaches a cell its static objects
			// change state.
			gridTimes.Add(-1);
			gridInitialised.Add(false);
		}
		PrecomputeGridSizes();
	}


	public void RegisterObject(CObject inObject)
	{
		if (!Initialised)
			InitialiseGrids();

		// Only the always-enabled list is checked for duplicates.
		if (alwaysEnabledObjects.Contains(inObject))
		{
			Debug.Log("Duplicate object registration : " + inObject);
		} else
		{
			if (inObject.isAlwaysEnabled)
			{
				alwaysEnabledObjects.Add(inObject);
			} else
			{
				// The bounds copied below come from the static fields this call sets, so nothing
				// may call getGridForPosition in between.
				int _gridVal = getGridForPosition(inObject.transform.position.x, inObject.transform.position.z);
				inObject.myGridValue = _gridVal;
				// originalGridValue keeps the cell from the first registration; later
				// registrations only change myGridValue.
				if (inObject.originalGridValue == -1)
				{
					inObject.originalGridValue = _gridVal;
				}
				inObject.lowBoundX = lastLowBoundX;
				inObject.lowBoundY = lastLowBoundY;
				inObject.highBoundX = lastHighBoundX;
				inObject.highBoundY = lastHighBoundY;
				if (inObject.isDynamicObject) {
					dynamicObjects[_gridVal].Add(inObject);
				} else {
					staticObjects[_gridVal].Add(inObject);
				}

				mustRefreshGrids = true;
			}
		}

	}


	public CObject FindNearestPickup(GameObject inSourceObject, float inMinDistance)
	{
		float _smallestVal = -1;
		CObject result = null;
		// Compared against squared distances, so objects strictly within inMinDistance qualify; -1
		// in _smallestVal means no candidate yet, and the result is null if none is found.
		float distSqr = inMinDistance * inMinDistance;
		// Only always-enabled objects are searched.
		foreach (CObject _alwaysEnabledObject in alwaysEnabledObjects)
		{
			if (_alwaysEnabledObject != null && _alwaysEnabledObject.isCollectable && _alwaysEnabledObject.m_state == CObject.PickupState.state_ready)
			{
				float _distanceToTest = (_alwaysEnabledObject.transform.position - inSourceObject.transform.position).sqrMagnitude;
				if (_distanceToTest < distSqr)
				{
					if (_distanceToTest < _smallestVal || _smallestVal == -1)
					{
						result = _alwaysEnabledObject;
						_smallestVal = _distanceToTest;
					}
				}
			}
		}
		return result;
	}

	public string getDebugString
	{
		get
		{
			string _result = string.Empty;
			string _currStr = string.Empty;

			for (int i = 0; i < gridTimes.Count; ++i)
			{
				bool active = gridTimes[i] > 0;
				if (active)
				{
					// Active cells show the first character of their timer, so 2.28 shows as 2 and
					// 0.5 as 0; inactive cells show a dot.
					_currStr += gridTimes[i].ToString()[0].ToString();
				} else
				{
					_currStr += ". ";
				}
				_currStr += " ";
				if (i % numHorizontalGridSections == numHorizontalGridSections-1)
				{
					_currStr += "\n";
					// Each finished row is prepended, so the highest row index is printed first.
					_result = _currStr + _result;
					_currStr = string.Empty;
				}
			}
			return _result;
		}
	}


	public int size
	{
		get
		{
			return (numHorizontalGridSections * numVerticalGridSections); 
		}
	}

	public void PrecomputeGridSizes()
	{
		xFractions = new List<float>();
		xAbsolute = new List<float>();
		yFractions = new List<float>();
		yAbsolute = new List<float>();

		// Stores numHorizontalGridSections + 1 boundaries measured from the map origin; with a
		// width of 4000 and 24 sections they are 0, 166.67 and so on up to 4000.
		for (int i = 0; i <= numHorizontalGridSections; ++i)
		{
			if (i == 0)
			{
				xFractions.Add(0);
				xAbsolute.Add(0);
			} else
			{
				float _thisPerc = (float)i / numHorizontalGridSections;
				xFractions.Add(_thisPerc);
				xAbsolute.Add(mapWidth * _thisPerc );
			}
		}
		for (int i = 0; i <= numVerticalGridSections; ++i)
		{
			if (i == 0)
			{
				yFractions.Add(0);
				yAbsolute.Add(0);
			} else
			{
				float _thisPerc = (float)i / numVerticalGridSections;
				yFractions.Add(_thisPerc);
				yAbsolute.Add(mapHeight * _thisPerc );
			}
		}
	}

	public int xyToIndex(int inX, int inY)
	{
		if (!Initialised)
			InitialiseGrids();
		return inY * numHorizontalGridSections + inX;
	}

	public int getGridForPosition(Vector3 inPosition)
	{
		if (!Initialised)
			InitialiseGrids();
		return getGridForPosition(inPosition.x, inPosition.z);
	}

	public int getGridForPosition(float inX, float inY)
	{
		if (!Initialised)
			InitialiseGrids();
		lastGridX = 0;
		lastGridY = 0;
		lastGridIndex = 0;

		// Coordinates are shifted so that mapLeft and mapTop become 0, matching xAbsolute and
		// yAbsolute.
		float _x = inX - mapLeft;
		float _y = inY - mapTop;

		// Picks the highest boundary strictly below the offset, so positions at or left of the map
		// edge fall in column 0 and positions past the far edge fall in the last column. With
		// mapLeft at -2000, x = 0 gives an offset of 2000, which equals boundary 12 and is not
		// greater than it, so the column is 11.
		for (int i = 0; i < numHorizontalGridSections; ++i)
		{
			// Bounds are updated only when a boundary is exceeded, so in column 0 with an offset
			// of 0 or less they keep the values from the previous call.
			if (_x > xAbsolute[i])
			{
				lastGridX = i;
				lastLowBoundX = xAbsolute[i];
				lastHighBoundX = xAbsolute[i+1];
			}
		}

		for (int i = 0; i < numVerticalGridSections; ++i)
		{
			if (_y > yAbsolute[i])
			{
				lastGridY = i;
				lastLowBoundY = yAbsolute[i];
				lastHighBoundY = yAbsolute[i+1];
			}
		}

		lastGridIndex = xyToIndex(lastGridX, lastGridY);
		return lastGridIndex;
	}

	public Vector3 getGridCenter(int gridX, int gridY)
	{
		if (!Initialised)
			InitialiseGrids();
		float a = (mapWidth / numHorizontalGridSections);
		float b = (mapHeight / numVerticalGridSections);
		// The result is the midpoint, (gridX + 0.5) * a, measured from the map origin without
		// mapLeft or mapTop; gridX 0 with a cell size of 166.67 gives 83.33.
		float x = (((gridX * a) + ((gridX + 1) * a)) * 0.5f);
		float z = (((gridY * b) + ((gridY + 1) * b)) * 0.5f);
		return new Vector3(x, 0, z);
	}

	public Vector3 getGridTopLeft(int gridX, int gridY)
	{
		if (!Initialised)
			InitialiseGrids();
		float a = (mapWidth / numHorizontalGridSections);
		float b = (mapHeight / numVerticalGridSections);
		float x = (gridX * a);
		float z = (gridY * b);
		return new Vector3(x, 0, z);
	}

	public Vector3 getGridBottomRight(int gridX, int gridY)
	{
		if (!Initialised)
			InitialiseGrids();
		float a = (mapWidth / numHorizontalGridSections);
		float b = (mapHeight / numVerticalGridSections);
		float x = ((gridX+1) * a);
		float z = ((gridY+1) * b);
		return new Vector3(x, 0, z);
	}
}
