// Stand-in for the ad plugins (AdMob and the cross-promotion banners): there is no ad network here, so no ad ever loads or shows.
using UnityEngine;
using System;

public class AdMob_Manager : MonoBehaviour
{
	public static AdMob_Manager Instance;

	public bool EnableAdMob = true;
	public bool IntWantedVisible;

	// Nothing loads without an ad network, so an interstitial is never loading and never ready.
	public bool IntIsLoading { get { return false; } }
	public bool IntIsReady { get { return false; } }

	void Awake ()
	{
		Instance = this;
	}

	public void LoadInterstitial (bool showWhenLoaded, bool forceLoad)
	{
		IntWantedVisible = EnableAdMob && showWhenLoaded;
	}

	public void CancelInterstitial ()
	{
		IntWantedVisible = false;
	}

	public void HideBanner (bool destroy)
	{
	}

	public void DestroyBanner ()
	{
	}
}

public static class IAS_Manager
{
	public static void RefreshBanners (int jsonFileId, int adType, bool forceChange, Action onRefreshed)
	{
	}
}
