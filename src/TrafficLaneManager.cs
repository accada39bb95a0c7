using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Traffic: clones of the car prefabs placed on free waypoints of the active map. Each lane is an
/// object whose child Waypoints, in child order, make one looped route; a lane belongs to the map
/// of its waypoints' m_Index.
/// </summary>
public class TrafficLaneManager : MonoBehaviour
{
	public static TrafficLaneManager Instance;

	public List<GameObject> CarPrefabs = new List<GameObject>();
	public List<Transform> Lanes = new List<Transform>();

	// Cars wait while a monitored transform (the player on foot) stands this close ahead of them.
	public float StopDistance = 8f;

	public int ActiveMap { get; private set; }

	List<AICarHandler> Cars = new List<AICarHandler>();
	List<Transform> MonitoredTransforms = new List<Transform>();

	public int TotalAIVehicles
	{
		get { return Cars.Count; }
	}

	void Awake()
	{
		Instance = Instance == null ? this : Instance;
	}

	public void SetActiveMap(int MapID)
	{
		if (MapID != ActiveMap)
			DespawnAllTraffic();

		ActiveMap = MapID;
	}

	/// <summary>
	/// -1 picks a random lane of the active map or a random waypoint of the lane. Does nothing when
	/// the waypoint is taken; the caller tries again.
	/// </summary>
	public void SpawnRandomTrafficVehicle(int LaneID, int WaypointID)
	{
		if (LaneID < 0)
		{
			List<int> MapLanes = new List<int>();
			for (int i = 0; i < Lanes.Count; i++)
			{
				Waypoint[] LanePoints = Lanes[i].GetComponentsInChildren<Waypoint>();
				if (LanePoints.Length > 0 && LanePoints[0].m_Index == ActiveMap)
					MapLanes.Add(i);
			}

			if (MapLanes.Count == 0)
				return;

			LaneID = MapLanes[Random.Range(0, MapLanes.Count)];
		}

		Waypoint[] Points = Lanes[LaneID].GetComponentsInChildren<Waypoint>();
		if (WaypointID < 0)
			WaypointID = Random.Range(0, Points.Length);

		Waypoint Point = Points[WaypointID];
		if (Point.m_isClaimed)
			return;

		GameObject Car = Instantiate(CarPrefabs[Random.Range(0, CarPrefabs.Count)], Point.transform.position, Point.transform.rotation);
		Car.SetActive(true);

		VehicleRefData RefData = Car.GetComponent<VehicleRefData>();
		if (RefData.Rigidbody != null)
			RefData.Rigidbody.isKinematic = true;

		RefData.CarHandlerScript.SetRoute(Points, WaypointID);
		Cars.Add(RefData.CarHandlerScript);
	}

	public void DespawnAllTraffic()
	{
		foreach (AICarHandler Car in Cars)
		{
			if (Car != null)
			{
				// Inactive at once, so no car claims another waypoint before it goes.
				Car.gameObject.SetActive(false);
				Destroy(Car.gameObject);
			}
		}

		Cars.Clear();
		WaypointManager.unClaimWaypoints();
	}

	public bool IsMonitoredAhead(Vector3 Position, Vector3 Forward)
	{
		foreach (Transform Monitored in MonitoredTransforms)
		{
			Vector3 Delta = Monitored.position - Position;
			if (Delta.magnitude < StopDistance && Vector3.Dot(Delta, Forward) > 0)
				return true;
		}

		return false;
	}

	public void AddMonitoredTransform(Transform Monitored)
	{
		if (!MonitoredTransforms.Contains(Monitored))
			MonitoredTransforms.Add(Monitored);
	}

	public void RemoveMonitoredTransform(Transform Monitored)
	{
		MonitoredTransforms.Remove(Monitored);
	}

	public void ClearMonitoredTransforms()
	{
		MonitoredTransforms.Clear();
	}
}
