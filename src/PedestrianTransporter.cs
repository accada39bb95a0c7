/*
 * Places the one pedestrian shared through FireMissionManager at this transporter and steps it
 * through states. SetState calls the matching Pedestrian action and records the state. Each frame,
 * Update keeps a driven pedestrian on the vehicle seat and walks this transporter toward or away
 * from the active vehicle. ReturnToStartPosition restores the local pose cached on first use.
 */
using UnityEngine;

public class PedestrianTransporter : MonoBehaviour
{
    private bool hasOriginalPos;
    public Vector3 originalStartPos = Vector3.zero;
    public Vector3 originalStartAngles = Vector3.zero; 
    public PEDSTATE currentState;
    public SittingPos cachedSittingPos;

    public Pedestrian sharedPedestrian
    {
        get
        {
            return FireMissionManager.Instance.basePedestrian;
        }
    }

    private void Awake()
    {
        checkOriginalPos();
    }

    /// <summary>
    /// Caches the local pose only once, whether first reached from Awake or from
    /// ReturnToStartPosition.
    /// </summary>
    public void checkOriginalPos()
    {
        if(hasOriginalPos)
        {
            return;
        }

        hasOriginalPos = true;
        originalStartPos = transform.localPosition;
        originalStartAngles = transform.localEulerAngles;
    }

    public void ReturnToStartPosition()
    {
        checkOriginalPos();
        transform.localPosition = originalStartPos;
        transform.localEulerAngles = originalStartAngles;
    }

    public void prep()
    {
        if (this.GetComponent<MeshRenderer>() != null)
        {
            this.GetComponent<MeshRenderer>().enabled = false;
        }

        SetState(PEDSTATE.IDLE);
    }

    public void cleanup()
    {
        sharedPedestrian.cleanup();

    }

    public void SetState(PEDSTATE inState)
    {
        switch (inState)
        {
            default:
                Debug.Log("invalid state");

                break;
            case PEDSTATE.OFFLINE:
                this.cleanup();
                break;
            // IDLE resets the shared pedestrian and reparents it here, so whichever transporter
            // last entered IDLE holds it.
            case PEDSTATE.IDLE:
                sharedPedestrian.cleanup();
                sharedPedestrian.setNewParent(this.transform);
                sharedPedestrian.Idle();
                break;
            case PEDSTATE.EMOTE:
                sharedPedestrian.Emote();
                break;
            case PEDSTATE.WALKING:
                sharedPedestrian.Walk();
                break;
            case PEDSTATE.DRIVEN:
                sharedPedestrian.sit();
                // Caches the seat of the vehicle active at this moment; Update follows it while
                // DRIVEN.
                cachedSittingPos = VehicleManager.Instance.GetActiveVehicle().Container.gameObject.GetComponentInChildren<SittingPos>();
                break;
            case PEDSTATE.WALKINGAWAY:
                sharedPedestrian.WalkAway();
                break;
            case PEDSTATE.FINISHED:
                cleanup();
                break;
        }
        // Recorded even for unhandled states, so Update sees the requested value.
        currentState = inState;
    }

    public void Update()
    {
            if (currentState == PEDSTATE.DRIVEN && cachedSittingPos != null)
            {
                // The world pose is copied every frame instead of parenting the pedestrian to the
                // seat.
                sharedPedestrian.transform.position = cachedSittingPos.transform.position;
                sharedPedestrian.transform.rotation = cachedSittingPos.transform.rotation;
            }

			if (currentState == PEDSTATE.WALKING || currentState == PEDSTATE.WALKINGAWAY)
			{
				transform.LookAt(VehicleManager.Instance.GetActiveVehicle().Container.transform);
				// forward is read after LookAt but before pitch is removed, so it can keep a
				// vertical part.
				var forward = transform.forward;
				transform.eulerAngles = new Vector3(0f, transform.eulerAngles.y, 0f);

				Vector3 newWalkAddPos = forward * Time.deltaTime * 2f;
                if (currentState == PEDSTATE.WALKINGAWAY)
                {
                    newWalkAddPos *= -1f;
                }


                // Net speed is 2 * 0.6 = 1.2 units per second; at 60 fps a frame moves about 0.02
                // units.
                newWalkAddPos *= 0.6f;

				transform.position += newWalkAddPos;
			}
    }
}
