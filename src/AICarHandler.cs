using UnityEngine;

/// <summary>
/// Drives a traffic car from waypoint to waypoint along its lane. It claims the waypoint it drives
/// to before leaving (waiting while another car holds it) and frees the one it left.
/// </summary>
public class AICarHandler : MonoBehaviour
{
	public float Speed = 8f;

	Waypoint[] Route;
	int CurrentPoint;
	int NextPoint = -1;

	public void SetRoute(Waypoint[] Points, int StartPoint)
	{
		Route = Points;
		CurrentPoint = StartPoint;
		NextPoint = -1;
		Route[CurrentPoint].m_isClaimed = true;
	}

	void Update()
	{
		if (Route == null)
			return;

		if (NextPoint < 0)
		{
			int Wanted = (CurrentPoint + 1) % Route.Length;
			if (Route[Wanted].m_isClaimed)
				return;

			NextPoint = Wanted;
			Route[NextPoint].m_isClaimed = true;
		}

		if (TrafficLaneManager.Instance.IsMonitoredAhead(transform.position, transform.forward))
			return;

		Vector3 Target = Route[NextPoint].transform.position;
		transform.position = Vector3.MoveTowards(transform.position, Target, Speed * Time.deltaTime);

		if (transform.position == Target)
		{
			Route[CurrentPoint].m_isClaimed = false;
			CurrentPoint = NextPoint;
			NextPoint = -1;
		}
		else
		{
			transform.LookAt(Target);
		}
	}
}
