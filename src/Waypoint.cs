/*
 * Each waypoint registers itself with the shared manager when it starts, then appends a random
 * value to its name.
 */
using UnityEngine;

public class Waypoint : MonoBehaviour
{
	public enum WaypointLocation {loc_left, loc_center, loc_right,loc_either};
	
	public WaypointLocation m_Location = WaypointLocation.loc_center;
	public int m_Index;
	public bool m_isClaimed;
	
	void Start()
	{
		WaypointManager.RegisterWaypoint( this );
		name+=Random.value.ToString();
	}
}
