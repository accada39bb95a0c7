/*
 * Turns driving events into tip adjustments and on-screen feedback. Update builds a high-speed
 * bonus while speed exceeds 80. Each frame it shows whichever active timer has priority through
 * TipUpdate: pedestrian hit first, then car crash, then building crash, then high speed. The Hit
 * methods subtract from FireMissionManager's tip once per cooldown window and refresh their timer,
 * which Update then counts down. When the high-speed timer runs out, the accumulated bonus is
 * added to the tip.
 */
using UnityEngine;

public class StuntManager : MonoBehaviour {

	/// <summary>
	/// Overwritten by each Awake, so the most recently awakened instance wins.
	/// </summary>
	static public StuntManager Instance = null;
	float currSpeedTimer = 0.0f;
	float currSpeedAccumulator = 0.0f;
	/// <summary>
	/// Caps the high-speed bonus across a run: once it reaches 5.0, nothing more accumulates until
	/// Clear resets it.
	/// </summary>
	float totalSpeedAccumulator = 0.0f;

	/// <summary>
	/// Countdown timers in seconds; a value of exactly zero is what lets the matching Hit method
	/// charge again.
	/// </summary>
	public float hitPedestrianTime = 0.0f;
	public float hitAnotherCarTime = 0.0f;
	public float hitBuildingTime = 0.0f;

	/// <summary>
	/// The last pedestrian found by hasPed, used as the position and voice for reaction sounds.
	/// </summary>
	public static Pedestrian lastCarriedPedestrian;

	private void Awake()
	{
		Instance = this;
	}
	public string red(string inString)
	{
		return "[FF4444]" + inString + "[-]";
	}
	public string green(string inString)
	{
		return "[44FF44]" + inString + "[-]";
	}
	/// <summary>
	/// Resets the speed bonus state and the car and building timers; hitPedestrianTime is left as
	/// it is.
	/// </summary>
	public void Clear()
	{
		currSpeedTimer = 0.0f;
		hitAnotherCarTime = 0.0f;
		hitBuildingTime = 0.0f;
		currSpeedAccumulator = 0.0f;
		totalSpeedAccumulator = 0.0f;
	}

	bool tipsEnabled {
		get {
			return FireMissionManager.Instance.canDoTips();
		}
	}

    void Update()
    {
        if (VehicleManager.Instance == null || VehicleManager.Instance.GetActiveVehicle() == null)
        {
            return;
        }
        float speed = VehicleManager.Instance.GetSpeed();

        // Each frame above 80 adds 0.01 and refreshes the one-second display timer; e.g. 100 such
        // frames build 1.00, up to the 5.0 run total.
        if (speed > 80f && totalSpeedAccumulator < 5.0f)
        {
            currSpeedTimer = 1.0f;
            currSpeedAccumulator += 0.01f;
            totalSpeedAccumulator += 0.01f;
        }
        // The else-if chain services only the highest-priority active timer, so lower timers pause
        // while a higher one runs.
        if (hitPedestrianTime > 0.0f)
        {
            hitPedestrianTime -= Time.deltaTime;
            if (hitPedestrianTime < 0.0f)
            {
                // Snapping to zero matters, because HitPedestrian only subtracts again when the
                // timer equals 0.0f exactly.
                hitPedestrianTime = 0.0f;
            }
            if (tipsEnabled)
            {
                TipUpdate.setAdditionLabel("Pedestrian");
            }
            if (tipsEnabled)
            {
                TipUpdate.setAdditionValue(red("-$4"));
            }
        }
        else if (hitAnotherCarTime > 0.0f)
        {
            hitAnotherCarTime -= Time.deltaTime;
            if (hitAnotherCarTime < 0.0f)
            {
                hitAnotherCarTime = 0.0f;
            }
            if (tipsEnabled)
            {
                TipUpdate.setAdditionLabel("Crash");
            }
            if (tipsEnabled)
            {
                TipUpdate.setAdditionValue(red("-$2"));
            }
        }
        else if (hitBuildingTime > 0.0f)
        {
            hitBuildingTime -= Time.deltaTime;
            if (hitBuildingTime < 0.0f)
            {
                hitBuildingTime = 0.0f;
            }
            if (tipsEnabled)
            {
                TipUpdate.setAdditionLabel("Crash");
            }
            if (tipsEnabled)
            {
                TipUpdate.setAdditionValue(red("-$2"));
            }
        }
        else if (currSpeedTimer > 0.0f)
        {
            currSpeedTimer -= Time.deltaTime;
            if (tipsEnabled)
            {
                TipUpdate.setAdditionLabel("High Speed");
            }
            if (tipsEnabled)
            {
                // "C2" formats the value as currency with two decimals in the current culture.
                TipUpdate.setAdditionValue(green(currSpeedAccumulator.ToString("C2")));
            }
            // Once the display timer expires, the burst's accumulated bonus is paid out and then
            // reset for the next burst.
            if (currSpeedTimer <= 0.0f)
            {
                FireMissionManager.Instance.addTip(currSpeedAccumulator);
                currSpeedTimer = 0.0f;
                currSpeedAccumulator = 0.0f;
                // hasPed also refreshes lastCarriedPedestrian, so the sound comes from the current
                // passenger.
                if (tipsEnabled && hasPed)
                {
                    PedSounds.Instance.PlayClip(StuntManager.lastCarriedPedestrian.transform, SOUNDTYPE.WOO, StuntManager.lastCarriedPedestrian.isFemale);
                }
            }
        }
    }

    public void HitPedestrian()
	{
		if (tipsEnabled == false) {
			return;
		}
		// Repeated hits inside the 1.4 s window only extend the timer and do not charge again.
		if (hitPedestrianTime == 0.0f) {
			FireMissionManager.Instance.subtractTip (4.0f);
			if (hasPed) {
				PedSounds.Instance.PlayClip(StuntManager.lastCarriedPedestrian.transform, SOUNDTYPE.OUCH, StuntManager.lastCarriedPedestrian.isFemale);
			}
		}
		hitPedestrianTime = 1.4f;
	}
	public void HitAnotherCar()
	{
		if (tipsEnabled == false) {
			return;
		}
		if (hitAnotherCarTime == 0.0f) {
			FireMissionManager.Instance.subtractTip (2.0f);
			if (hasPed) {
				PedSounds.Instance.PlayClip(StuntManager.lastCarriedPedestrian.transform, SOUNDTYPE.OUCH, StuntManager.lastCarriedPedestrian.isFemale);
			}
		}
		hitAnotherCarTime = 1.0f;
	}
	public void HitBuilding()
	{
		if (tipsEnabled == false) {
			return;
		}
		if (hitBuildingTime == 0.0f) {
			FireMissionManager.Instance.subtractTip (2.0f);
			if (hasPed) {
				PedSounds.Instance.PlayClip(StuntManager.lastCarriedPedestrian.transform, SOUNDTYPE.OUCH, StuntManager.lastCarriedPedestrian.isFemale);
			}
		}
		hitBuildingTime = 1.0f;
	}

	/// <summary>
	/// Walks the chain from FireMissionManager to the transporter's shared pedestrian and returns
	/// false at the first null. On success it caches that pedestrian as a side effect.
	/// </summary>
	public bool hasPed {
		get{ 
			if (FireMissionManager.Instance == null) {
				return false;
			}
			if (FireMissionManager.Instance.ActiveFireGroup == null) {
				return false;
			}
			if (FireMissionManager.Instance.ActiveFireGroup.pedestrianTransporter == null) {
				return false;
			}
			if (FireMissionManager.Instance.ActiveFireGroup.pedestrianTransporter.sharedPedestrian == null) {
				return false;
			}
			lastCarriedPedestrian = FireMissionManager.Instance.ActiveFireGroup.pedestrianTransporter.sharedPedestrian;
			return true;
		} 
	}
}
