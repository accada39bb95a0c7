/*
 * Keeps one static list of waypoints that register themselves, and finds the nearest one to a
 * position, optionally filtered by index and location and optionally randomly passing over closer
 * matches. Registering also tracks the highest index seen. Clearing only empties the list when
 * forceTestLevels is set; otherwise the old entries stay and only the highest index is reset to
 * -1.
 */
using UnityEngine;
using System.Collections.Generic;

public class WaypointManager
{
	public static bool forceTestLevels = false;
	
	private static List<Waypoint> _waypointList = new List<Waypoint>();
	private static int _highestLevelIndex = 0;
	
	public static int highestWaypointIndex 
	{
		get { return _highestLevelIndex; }
	}
	
	public static void RegisterWaypoint(Waypoint inPoint)
	{
		if (inPoint != null)
		{
			// A waypoint already in the list is not added twice; an error is logged instead.
			if (_waypointList.IndexOf(inPoint) == -1)
			{
				_waypointList.Add(inPoint);
				// This value only grows on registration; clearWaypoints is the only place that
				// lowers it.
				if (inPoint.m_Index > _highestLevelIndex)
					_highestLevelIndex = inPoint.m_Index;
			}
			else
				Debug.LogError("WaypointManager.RegisterWaypoint(): Attempt to register duplicate waypoint");
		}
		else 
			Debug.LogError("WaypointManager.RegisterWaypoint(): Recieved null Waypoint");
	}
	
	public static void unClaimWaypoints()
    {
		foreach (Waypoint item in _waypointList)
		{
			if (item != null)
				item.m_isClaimed = false;
		}
	}
	
	public static void clearWaypoints()
	{
		if (forceTestLevels)
		{
			for (int i = 0; i < _waypointList.Count; i++)
				_waypointList[i] = null;
			
			_waypointList.Clear();
		}
		_highestLevelIndex = -1;
	}
	
	public static Waypoint getClosestWaypoint( Vector3 inPosition, int inIndex = -1, float inChanceOfError = 0.0f, Waypoint.WaypointLocation inPreferedLocation = Waypoint.WaypointLocation.loc_either )
	{
		// A value of -1 means no candidate has been accepted yet, so the first match is always
		// taken.
		float bestDistance = -1;
		Waypoint result = null;

		bool firstLevel = true;
		
		foreach (Waypoint item in _waypointList) 
        {
			// Destroyed waypoints kept by clearWaypoints are skipped.
			if (item == null)
				continue;
        	if (inPreferedLocation == Waypoint.WaypointLocation.loc_either ||
				item.m_Location == inPreferedLocation )
        	{
	            if (inIndex == -1 || item.m_Index == inIndex)
				{
					Vector3 yFlattenedVector = (inPosition - item.transform.position);
					// Vertical distance is multiplied by 4, so it weighs 16 times as much in the
					// squared distance: a waypoint 1 unit above scores 16, one 1 unit to the side
					// scores 1.
					yFlattenedVector.Scale(new Vector3(1,4,1));
					
					float yFlattenedSqrDist = yFlattenedVector.sqrMagnitude;
					if (yFlattenedSqrDist < bestDistance || bestDistance == -1)
					{
						bool useError = false;
						// The first accepted match is never skipped. After a skip, firstLevel
						// forces the next closer match to be accepted, so two closer matches in a
						// row are never both skipped.
						if (!firstLevel && Random.value < inChanceOfError)
						{
							useError = true;
							firstLevel = true;
						}							

						if (!useError)
						{
							bestDistance = yFlattenedSqrDist;
							result = item;
							firstLevel = false;
						}
						useError = false;
					}
				}
			}
        }
		
		// Null when no waypoint passes the location and index filters.
		return result;
	}
	
	public static void debug()
    {
       Debug.Log(" WaypointList : "+ _waypointList);
       Debug.Log(" Num Waypoints : "+ _waypointList.Count);
    }
}
