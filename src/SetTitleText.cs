/*
 * Sets the title label each time the object is enabled, adding a "Pro" suffix for premium builds
 * or for players who have bought anything; the bracketed hex codes are label colour tags.
 */
using UnityEngine;

public class SetTitleText : MonoBehaviour
{

	//ref
	private UILabel SelfLabel;

	private void Awake ()
	{
		SelfLabel = GetComponent<UILabel>();
	}

	private void OnEnable ()
	{
		if(GameManager.Instance.IsPremiumBuild || SaveDataManager.Instance.PlayerAnalytics.HasPurchasedAnything)
		{
			SelfLabel.text = "Real City [FFFF00]Taxi Driving [-] Driving Sim [FFCC00]Pro[-]";
		}
		else
		{
			SelfLabel.text = "Real City [FFFF00]Taxi Driving [-] Driving Sim";
		}
	}
}
