/*
 * A component whose only content is a public integer index.
 */
using UnityEngine;

public class WaypointTrigger : MonoBehaviour
{
	
	public int m_Index;
	
		
	
}
