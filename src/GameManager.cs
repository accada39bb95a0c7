/*
 * Runs the game's top-level flow as a scene singleton: pausing, muting, the back-screen overlay,
 * touch versus controller UI, handed layout, map choice, and level entry and exit. EnterGame
 * starts a coroutine that shows the loading screen, may wait for an interstitial, fills traffic,
 * spawns the active vehicle at the map's spawn point and puts the player in it; CleanupLevel takes
 * that state back down for the menu. Pausing stores the time scale and mute state so unpausing can
 * restore them, and the back screen keeps its own saved pause state on top of that. Settings the
 * user changes are written through the save manager, and Start reapplies the saved ones. Billing
 * results arrive through static events that are subscribed only while the component is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Joystick shows the button controls container and Tilt shows the tilt one; see
    /// SetControlMethod.
    /// </summary>
    public enum ControlMethods
    {
        Joystick,
        Tilt
    }

    /// <summary>
    /// Set in Awake to the first GameManager; the Awake of any later one leaves it unchanged.
    /// </summary>
    public static GameManager Instance;



    public AudioMixer MainAudioMixer;

    public bool IsPaused { get; set; }
    public bool IsMuted { get; set; }
    /// <summary>
    /// Read by the level-entry coroutine; when false, or on a TV build, no interstitial is loaded
    /// before play.
    /// </summary>
    public bool InterstitialWanted { get; set; }

    /// <summary>
    /// Pause state saved when the back screen opens and restored when it closes.
    /// </summary>
    public bool WasPausedBeforeBackscreen { get; set; }
    public bool IsBackscreenOpen { get; set; }

    public ControlMethods SelectedControlMethod;

    public bool HasBeenStuck { get; set; }



    /// <summary>
    /// Time scale saved at pause, so unpausing returns to it rather than to 1.
    /// </summary>
    float TimescaleBeforePause;
    /// <summary>
    /// Mute state saved at pause; unpausing restores it, so the pause's own mute is undone while a
    /// user's mute stays.
    /// </summary>
    bool MutedStateBeforePause;

    public string MoreGamesURL = "https://play.google.com/store/apps/developer?id=Example+Studio";

    public int ActiveMapID { get; set; }

    /// <summary>
    /// Counts scaled seconds only while in game; level entry resets it to 0 just before the vehicle
    /// spawns.
    /// </summary>
    public float TimeSinceLevelEnter { get; set; }
    /// <summary>
    /// Counts scaled seconds in every state and is reset to 0 on unpause; because the time scale is
    /// 0 while paused, it measures time since the last unpause.
    /// </summary>
    public float TimeSincePaused { get; set; }

    public bool IsInVehicleMode { get; set; }

    [Header("Keeping this same as ScreenManager mapping, but allows easy inspector editing")]
    public GameObject ButtonControlsContainer;
    public GameObject TiltControlsContainer;

    public GameObject tipContainer;

    [Header("Change below behaviour for own game")]
    public bool AskControlSelectionFirstLaunch;
    public bool AlwaysAskControlSelection;
    public bool AlwaysAskVehicleSelection;

    /// <summary>
    /// Disables ads at Start and skips the interstitial wait on level entry.
    /// </summary>
    public bool IsAndroidTVBuild;
    public bool IsPremiumBuild;

    public bool DisableIngameBanner;

    /// <summary>
    /// Indexed by map ID; SetMap shows only the entry at that index.
    /// </summary>
    public List<GameObject> MapObjects = new List<GameObject>();

    /// <summary>
    /// Indexed by map ID like MapObjects; level entry spawns the vehicle at the active map's entry.
    /// </summary>
    public List<Transform> SpawnPositions = new List<Transform>();

    /// <summary>
    /// Shown for touch play and hidden while a controller is used; the Enable list below gets the
    /// opposite state.
    /// </summary>
    public List<GameObject> ControllerInputDisableObjects = new List<GameObject>();
    public List<GameObject> ControllerInputEnableObjects = new List<GameObject>();

    public List<GameObject> VehicleModeUI = new List<GameObject>();
    public List<GameObject> WalkingModeUI = new List<GameObject>();

    public UIRoot NGUIUIRoot;
    public Camera NGUIUICamera;
    public PlayerHandler Player;
    public GameObject Hose;

    /// <summary>
    /// Start replaces this default with the saved value, or with 17 when the saved one lies outside
    /// 10 to 30.
    /// </summary>
    public float RotationSensitivity = 2.0f;
    private bool IsRightHandedMode = true;
    public List<GameObject> RightHandedObjects = new List<GameObject>();
    public List<GameObject> LeftHandedObjects = new List<GameObject>();

    public GameObject[] menuModels;

    /// <summary>
    /// Seconds, counted in scaled frame time, that level entry waits for an interstitial that is
    /// still loading.
    /// </summary>
    public float MaxInterstitialWaitTime = 3;
    public UILabel HandedModeLabel;

    public UITweener BikeSelectFlash;
    public UITweener RespawnButtonFlash;
    public UITweener UnlinkTrailerButtonFlash;
    public UITweener RepairTrailerButtonFlash;

    public int AnalyticsTotalRefuels { get; set; }
    public int AnalyticsTotalWaterRefills { get; set; }

    public int AnalyticsTotalInterstitialImpressions { get; set; }
    public int AnalyticsTotalBannerImpressions { get; set; }
    
    /// <summary>
    /// Puts the controller lists back into the touch layout, then reapplies the saved control
    /// method without saving it, which shows the joystick or tilt container again once InputManager
    /// no longer reports an active controller.
    /// </summary>
    public void SetTouchUIMode()
    {
        if (ControllerInputDisableObjects.Count > 0)
        {
            foreach (GameObject Obj in ControllerInputDisableObjects)
            {
                Obj.SetActive(true);
            }
        }

        if (ControllerInputEnableObjects.Count > 0)
        {
            foreach (GameObject Obj in ControllerInputEnableObjects)
            {
                Obj.SetActive(false);
            }
        }

        SetControlMethod(SaveDataManager.Instance.PlayerSettings.ControlMethod, false);
    }

    /// <summary>
    /// Opposite of SetTouchUIMode; the joystick and tilt containers keep their current state
    /// because SetControlMethod is not called.
    /// </summary>
    public void SetControllerUIMode()
    {
        if (ControllerInputDisableObjects.Count > 0)
        {
            foreach (GameObject Obj in ControllerInputDisableObjects)
            {
                Obj.SetActive(false);
            }
        }

        if (ControllerInputEnableObjects.Count > 0)
        {
            foreach (GameObject Obj in ControllerInputEnableObjects)
            {
                Obj.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Getting in is always allowed; getting out happens only when the player can spawn at the
    /// vehicle's exit point, otherwise a blocked-door message appears and no state changes.
    /// </summary>
    public void SetVehicleMode(bool WantVehicleMode)
    {
        if (WantVehicleMode || Player.CanSpawnAtPosition(VehicleManager.Instance.GetActiveVehicle().ExitTransform.position))
        {
            IsInVehicleMode = WantVehicleMode;

            // Vehicle and walking UI lists are set to opposite states.
            foreach (GameObject Obj in VehicleModeUI)
            {
                Obj.SetActive(WantVehicleMode);
            }

            foreach (GameObject Obj in WalkingModeUI)
            {
                Obj.SetActive(!WantVehicleMode);
            }

            CameraManager.Instance.SetCameraMode(WantVehicleMode ? CameraManager.CameraMode.IngameDriving : CameraManager.CameraMode.IngameWalking);
            // The player is placed at the exit point in both directions, so it stands there
            // whenever it is next enabled.
            Player.SetSpawnPosition(VehicleManager.Instance.GetActiveVehicle().ExitTransform.position, VehicleManager.Instance.GetActiveVehicle().ExitTransform.forward);
            Player.gameObject.SetActive(!WantVehicleMode);
            Hose.SetActive(!WantVehicleMode);

            if (WantVehicleMode)
            {
                SoundManager.Instance.PlaySound(SoundManager.SoundList.EnterVehicle, VehicleManager.Instance.GetActiveVehicle().Container.transform.position, 1, 1, false);

                // Traffic monitors the walking player's camera only while on foot: getting in
                // removes it and getting out adds it back.
                TrafficLaneManager.Instance.RemoveMonitoredTransform(Instance.Player.CameraTransform);
            }
            else
            {
                SoundManager.Instance.PlaySound(SoundManager.SoundList.ExitVehicle, Player.CameraTransform.position, 1, 1, false);

                TrafficLaneManager.Instance.AddMonitoredTransform(Instance.Player.CameraTransform);
            }

            // Called in both directions, after the player and hose objects have been switched on
            // or off.
            Player.ForceDisableHose();
        }
        else
        {
            IngameMessageManager.Instance.ShowMessage("Driver door blocked! Cannot get out of vehicle here.", 5, 1, false);
        }
    }

    void Awake()
    {
        // Keeps the first instance: a second GameManager leaves Instance pointing at the earlier
        // one.
        Instance = Instance == null ? this : Instance;

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.runInBackground = true;
        Application.targetFrameRate = 60;
    }

    void OnEnable()
    {
        // Added here and removed in OnDisable, so the static billing events do not call into this
        // component while it is disabled.
        GoogleIABAgent.OnPurchaseCompleted += OnPurchaseCompleted;
        GoogleIABAgent.OnPurchaseFailed += OnPurchaseFailed;
        GoogleIABAgent.OnPurchaseCancelled += OnPurchaseCancelled;
    }

    void OnDisable()
    {
        GoogleIABAgent.OnPurchaseCompleted -= OnPurchaseCompleted;
        GoogleIABAgent.OnPurchaseFailed -= OnPurchaseFailed;
        GoogleIABAgent.OnPurchaseCancelled -= OnPurchaseCancelled;
    }

    // Starts the Pro purchase on billing; its result comes back through the handlers below.
    public void PurchasePro()
    {
        // Only the "premium" product is requested here; the completion handler also accepts the
        // other premium SKUs.
        GoogleIABAgent.PurchaseProduct("premium");
    }

    /// <summary>
    /// Any of the five premium SKUs unlocks Pro. Ads are disabled at once, and HasPurchasedAnything
    /// is saved so that Start disables them again on later launches. Any other SKU shows an error
    /// and is logged as charged.
    /// </summary>
    public void OnPurchaseCompleted(GoogleIABReceipt Receipt)
    {
        IABInventory PurchasedItem = IAB_Manager.Instance.GetItem(Receipt.sku);

        switch (Receipt.sku)
        {
            case "premium":
            case "premium_highprice":
            case "premium_tv":
            case "premium_price1":
            case "premium_price2":
                MessagePopupManager.Instance.ShowMessage("Successfully Upgraded to Pro!", "You now have benefits of no ads, unlimited fuel & water and all fire trucks are now unlocked! (Including a bonus exclusive fire truck!");
                DisableAds();
                SaveDataManager.Instance.PlayerAnalytics.HasPurchasedAnything = true;
                // Saved immediately, so the purchase flag survives a quit that happens before any
                // other save.
                SaveDataManager.Instance.SaveSingle(SaveDataManager.SaveDataTypes.SavedData_Analytics);
                GoogleAnalytics.Instance.LogEvent("Purchases", "Success", Receipt.sku, 0);
                BikeSelectUpdater.Instance.UpdateScreen();
                break;

            default:
                MessagePopupManager.Instance.ShowMessage("Invalid Purchase!", "Something went wrong and the item you purchased does not exist! Please request a refund via Google Play!");
                GoogleAnalytics.Instance.LogEvent("Purchases", "Error (user was charged)", Receipt.sku, 0);
                break;
        }
    }

    /// <summary>
    /// Hides and destroys the banner, cancels any pending interstitial and switches the ad manager
    /// off, then hides the fuel and water bars to match the Pro message of unlimited fuel and
    /// water.
    /// </summary>
    public void DisableAds()
    {
        AdMob_Manager.Instance.HideBanner(false);
        AdMob_Manager.Instance.DestroyBanner();
        AdMob_Manager.Instance.CancelInterstitial();
        AdMob_Manager.Instance.EnableAdMob = false;

        FuelManager.Instance.FuelContainer.SetActive(false);
        FuelManager.Instance.WaterbarContainer.SetActive(false);
    }

    /// <summary>
    /// Shows the billing error text as received and logs it as not charged.
    /// </summary>
    public void OnPurchaseFailed(string ProductId, string Error)
    {
        MessagePopupManager.Instance.ShowMessage("Purchase Failed!", Error);
        GoogleAnalytics.Instance.LogEvent("Purchases", "Error (not charged)", Error, 0);
    }

    public void OnPurchaseCancelled(string ProductId)
    {
        MessagePopupManager.Instance.ShowMessage("Purchase Cancelled!", "You cancelled the purchase!");
        GoogleAnalytics.Instance.LogEvent("Purchases", "Cancelled", ProductId, 0);
    }

    /// <summary>
    /// Shows the menu, reapplies the saved control and handed settings, checks the sensitivity
    /// range, starts push notifications, and disables ads for buyers and for TV or premium builds.
    /// </summary>
    void Start ()
	{
        ScreenManager.Instance.SetScreen(ScreenManager.ScreenType.Menu, true);
        
        // False keeps this call from saving settings again; the handed call below passes true, so
        // it writes the loaded value back and saves.
        SetControlMethod(SaveDataManager.Instance.PlayerSettings.ControlMethod, false);
        SetHandedMode(SaveDataManager.Instance.PlayerSettings.IsRightHanded, true);
        
        float RotationSense = SaveDataManager.Instance.PlayerSettings.RotationSensitivity;
        // Saved values outside 10 to 30 fall back to 17: a saved 5 or 0 becomes 17, while 20 is
        // kept.
        RotationSensitivity = RotationSense < 10 || RotationSense > 30 ? 17.0f : RotationSense;

        OneSignal.StartInit("YOUR_ONESIGNAL_APP_ID", null)
            .HandleNotificationOpened(HandleNotificationOpened)
            .HandleNotificationReceived(HandleNotificationReceived)
            .EndInit();

        // Notifications that arrive while the app is in focus are not displayed.
        OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.None;
        
        if(SaveDataManager.Instance.PlayerAnalytics.HasPurchasedAnything || IsAndroidTVBuild || IsPremiumBuild)
        {
            DisableAds();
        }
    }

    /// <summary>
    /// Opened and received notifications are only logged, with the notification title as the label,
    /// and only when analytics exists.
    /// </summary>
    private void HandleNotificationOpened(OSNotificationOpenedResult Result)
    {
        if (GoogleAnalytics.Instance != null)
        {
            GoogleAnalytics.Instance.LogEvent("Notification Events", "Opened Notification", Result.notification.payload.title ,0);
        }
    }

    private void HandleNotificationReceived(OSNotification Notification)
    {
        if (GoogleAnalytics.Instance != null)
        {
            GoogleAnalytics.Instance.LogEvent("Notification Events", "Received Notification", Notification.payload.title, 0);
        }
    }

    /// <summary>
    /// A user choice is saved with HasSelectedControls set, which stops level entry from asking
    /// again on first launch. The containers change only when no controller is active, and Joystick
    /// or any other value shows the button controls. The control select screen is hidden in every
    /// case.
    /// </summary>
    public void SetControlMethod(ControlMethods InMethod, bool IsUserAction = true)
    {
        SelectedControlMethod = InMethod;

        if (IsUserAction)
        {
            SaveDataManager.Instance.PlayerSettings.ControlMethod = InMethod;
            SaveDataManager.Instance.PlayerAnalytics.HasSelectedControls = true;
            SaveDataManager.Instance.SaveSingle(SaveDataManager.SaveDataTypes.SavedData_Settings);
            SaveDataManager.Instance.SaveSingle(SaveDataManager.SaveDataTypes.SavedData_Analytics);
        }

        if (!InputManager.Instance.IsControllerActive)
        {
            switch (SelectedControlMethod)
            {
                case ControlMethods.Joystick:
                default:
                    ButtonControlsContainer.SetActive(true);
                    TiltControlsContainer.SetActive(false);
                    break;

                case ControlMethods.Tilt:
                    ButtonControlsContainer.SetActive(false);
                    TiltControlsContainer.SetActive(true);
                    break;
            }
        }

        ScreenManager.Instance.HideScreen(ScreenManager.ScreenType.ControlSelect);
    }

    /// <summary>
    /// Flips the layout and saves it as a user choice.
    /// </summary>
    public void ToggleHandedMode()
    {
        SetHandedMode(!IsRightHandedMode, true);
    }

    /// <summary>
    /// Right-handed shows RightHandedObjects and hides LeftHandedObjects, and left-handed does the
    /// reverse. The label offers the other mode, so right-handed reads "Switch to left handed
    /// mode".
    /// </summary>
    public void SetHandedMode(bool WantRightHandedMode, bool IsUserAction = true)
    {
        IsRightHandedMode = WantRightHandedMode;

        foreach(GameObject RightObj in RightHandedObjects)
        {
            RightObj.SetActive(IsRightHandedMode);
        }

        foreach (GameObject LeftObj in LeftHandedObjects)
        {
            LeftObj.SetActive(!IsRightHandedMode);
        }

        HandedModeLabel.text = "Switch to " + (IsRightHandedMode ? "left" : "right") + " handed mode";

        if(IsUserAction)
        {
            SaveDataManager.Instance.PlayerSettings.IsRightHanded = WantRightHandedMode;
            SaveDataManager.Instance.SaveSingle(SaveDataManager.SaveDataTypes.SavedData_Settings);
        }
    }

    /// <summary>
    /// While true, Update ignores the back key entirely.
    /// </summary>
    public bool IsBackButtonBusy { get; set; }

    void Update ()
    {
        if(ScreenManager.Instance.IsIngame())
        {
            TimeSinceLevelEnter += Time.deltaTime;
        }

        TimeSincePaused += Time.deltaTime;

        if (!IsBackButtonBusy && InputManager.Instance.GetBackscreenKey())
        {
            JarLoader.DoHapticFeedback(1);

            // In game and unpaused, back opens the pause screen. Anywhere else it toggles the back
            // screen, so a second press while paused opens the back screen instead of unpausing.
            if (ScreenManager.Instance.IsIngame() && !IsPaused)
            {
                ScreenManager.Instance.SetScreen(ScreenManager.ScreenType.Pause, true);
                SetPausedState(true);
            }
            else
            {
                ToggleBackscreen();
            }
        }

        if (InputManager.Instance.IsControllerActive && ScreenManager.Instance.IsIngame())
        {
            if (Instance.IsInVehicleMode && VehicleManager.Instance.GetActiveVehicle() != null)
            {
                // While driving an active vehicle, pressing the right button sets the handbrake to
                // 1 and releasing it sets it to 0.
                if (InputManager.Instance.GetRightButtonDown())
                {
                    InputManager.Instance.SetTouchHandbrake(1);
                }

                if (InputManager.Instance.GetRightButtonUp())
                {
                    InputManager.Instance.SetTouchHandbrake(0);
                }
            }

            // Advances the camera angle whenever a controller is used in game, in the vehicle or
            // on foot.
            if (InputManager.Instance.GetTopButton())
            {
                CameraManager.Instance.NextCameraAngle();
            }
        }
    }

    /// <summary>
    /// MapID must be a valid index into MapObjects. Every map is hidden, then only that one is
    /// shown, and the traffic manager is told the map when one exists.
    /// </summary>
    public void SetMap(int MapID)
    {
        ActiveMapID = MapID;

        foreach(GameObject Map in MapObjects)
        {
            Map.SetActive(false);
        }

        MapObjects[MapID].SetActive(true);

        if (TrafficLaneManager.Instance != null)
        {
            TrafficLaneManager.Instance.SetActiveMap(MapID);
        }
    }

    public void EnterGame()
    {
        StartCoroutine(LevelEnterCoroutine());
    }

    /// <summary>
    /// Runs across frames: hide the vehicles and show loading, do the optional interstitial wait,
    /// fill traffic, spawn the vehicle, then open the in-game screens. The vehicle is spawned
    /// before SetVehicleMode, which reads the spawned vehicle's exit point.
    /// </summary>
    IEnumerator LevelEnterCoroutine()
    {
        VehicleManager.Instance.HideAllVehicles();

        ScreenManager.Instance.SetScreen(ScreenManager.ScreenType.Loading, true);
        
        IAS_Manager.RefreshBanners(0, 1, false, null);

        // Real-time waits keep running even when the time scale is 0.
        yield return new WaitForSecondsRealtime(0.5f);
        
        if (InterstitialWanted && !IsAndroidTVBuild)
        {
            AdMob_Manager.Instance.LoadInterstitial(true, false);
            
            float TotalWaitTime = 0;
            // Loops while the ad is loading and not yet ready. With the default limit of 3, a load
            // that never finishes is abandoned after about 3 seconds of scaled frame time.
            while(!AdMob_Manager.Instance.IntIsReady && AdMob_Manager.Instance.IntIsLoading && TotalWaitTime <= MaxInterstitialWaitTime)
            {
                TotalWaitTime += Time.deltaTime;
                yield return null;
            }
            
            // Entered when the ad became ready, is no longer wanted visible, or stopped loading.
            // Only a load still running after the wait skips this branch and the fuel call inside
            // it.
            if (AdMob_Manager.Instance.IntIsReady || !AdMob_Manager.Instance.IntWantedVisible || !AdMob_Manager.Instance.IntIsLoading)
            {
                yield return new WaitForEndOfFrame();
                
                yield return new WaitForSecondsRealtime(0.5f);

                FuelManager.Instance.SetMinFuel();
            }
        }
        else
        {
            yield return new WaitForSecondsRealtime(0.5f);
        }

        // Any pending interstitial is cancelled on every path before play starts.
        AdMob_Manager.Instance.CancelInterstitial();

        // With automatic sync off, Transform moves reach physics only at the next simulation step
        // or at an explicit sync.
        Physics.autoSyncTransforms = false;

        for (int i = 0; i < 10; i++)
        {
            yield return new WaitForEndOfFrame();
        }

        // Low quality caps traffic at 35 cars, otherwise 120. Attempts are capped at four times
        // that, 140 or 480, so spawns that keep failing cannot loop forever.
        int maxCars = QualityThingie.lowQuality ? 35 : 120;
        int maxTries = maxCars*4;
        if (TrafficLaneManager.Instance != null)
        {
            // Only maps 0 and 1 get traffic, both filled the same way; any other map ID starts
            // with none.
            if (ActiveMapID == 0)
            {
                while (TrafficLaneManager.Instance.TotalAIVehicles < maxCars)
                {
                    TrafficLaneManager.Instance.SpawnRandomTrafficVehicle(-1, -1);
                    maxTries--;
                    if (maxTries <= 0)
                        break;
                }
            }
            else if (ActiveMapID == 1)
            {
                while (TrafficLaneManager.Instance.TotalAIVehicles < maxCars)
                {
                    TrafficLaneManager.Instance.SpawnRandomTrafficVehicle(-1, -1);
                    maxTries--;
                    if (maxTries <= 0)
                        break;
                }
            }
        }

        yield return null;
        
        TimeSinceLevelEnter = 0;
        VehicleData Vehicle = VehicleManager.Instance.GetActiveVehicle();

        // Uses the active map's spawn point, so SpawnPositions needs an entry for every map ID.
        VehicleManager.Instance.SpawnVehicle(Vehicle, SpawnPositions[ActiveMapID].position, SpawnPositions[ActiveMapID].rotation);
        VehicleManager.Instance.SaveDriveDistance();
        AccelerometerManager.Instance.SetCalibrationAngle();

        yield return null;

        // Puts the player into the vehicle; getting in skips the exit-point check.
        Instance.SetVehicleMode(true);
        CameraManager.Instance.SetCameraAngle(CameraManager.Instance.CameraAngle, false);
        CameraManager.Instance.SetInitialCamera(Vehicle.Camera3rdPersonTransform);
        
        // With AlwaysAskVehicleSelection, the game opens paused on vehicle select; otherwise it
        // goes straight into play.
        if (AlwaysAskVehicleSelection)
        {
            ScreenManager.Instance.SetScreen(ScreenManager.ScreenType.BikeSelect, true);
            Instance.SetPausedState(true);
        }
        else
        {
            ScreenManager.Instance.SetScreen(ScreenManager.ScreenType.Ingame, true);
        }

        // Control select opens over the game in one of two cases: on first launch until a choice
        // is saved, or, with AlwaysAskControlSelection, on every entry when no controller is
        // active.
        if (!AlwaysAskControlSelection)
        {
            if (AskControlSelectionFirstLaunch && !SaveDataManager.Instance.PlayerAnalytics.HasSelectedControls)
            {
                ScreenManager.Instance.SetScreen(ScreenManager.ScreenType.ControlSelect, false);
            }
        }
        else
        {
            if (!InputManager.Instance.IsControllerActive)
            {
                ScreenManager.Instance.SetScreen(ScreenManager.ScreenType.ControlSelect, false);
            }
        }

        yield return null;

        // Menu models are hidden only after the rest of the level is set up.
        foreach (GameObject MenuModel in menuModels)
        {
            MenuModel.SetActive(false);
        }
    }

    public bool HasTrailerBeenBroke { get; set; }


    /// <summary>
    /// Starting plays the tween forward. Stopping rewinds and disables it and sets the widget back
    /// to white, so the button does not stay tinted mid-flash. The three methods below follow the
    /// same pattern.
    /// </summary>
    public void SetIngameBikeSelectFlashState(bool IsFlashing)
    {
        if (IsFlashing)
        {
            BikeSelectFlash.PlayForward();
        }
        else
        {
            BikeSelectFlash.ResetToBeginning();
            BikeSelectFlash.enabled = false;
            BikeSelectFlash.GetComponent<UIWidget>().color = Color.white;
        }
    }

    public void SetIngameRespawnButtonFlashState(bool IsFlashing)
    {
        if (IsFlashing)
        {
            RespawnButtonFlash.PlayForward();
        }
        else
        {
            RespawnButtonFlash.ResetToBeginning();
            RespawnButtonFlash.enabled = false;
            RespawnButtonFlash.GetComponent<UIWidget>().color = Color.white;
        }
    }

    public void SetIngameUnlinkTrailerButtonFlashState(bool IsFlashing)
    {
        if (IsFlashing)
        {
            UnlinkTrailerButtonFlash.PlayForward();
        }
        else
        {
            UnlinkTrailerButtonFlash.ResetToBeginning();
            UnlinkTrailerButtonFlash.enabled = false;
            UnlinkTrailerButtonFlash.GetComponent<UIWidget>().color = Color.white;
        }
    }

    public void SetIngameRepairTrailerButtonFlashState(bool IsFlashing)
    {
        if (IsFlashing)
        {
            RepairTrailerButtonFlash.PlayForward();
        }
        else
        {
            RepairTrailerButtonFlash.ResetToBeginning();
            RepairTrailerButtonFlash.enabled = false;
            RepairTrailerButtonFlash.GetComponent<UIWidget>().color = Color.white;
        }
    }

    /// <summary>
    /// Takes down level state for a return to the menu. It unpauses first so the time scale and
    /// sound come back, stops and hides every vehicle and trailer, clears traffic, ends or cleans
    /// up the mission, and zeroes touch input.
    /// </summary>
    public void CleanupLevel()
    {
        SetPausedState(false);

        CameraManager.Instance.SetCameraMode(CameraManager.CameraMode.Menu);

        for(int i = 0; i < VehicleManager.Instance.Vehicles.Count; i++)
        {
            // Every vehicle, not only the active one, is stopped and hidden, so the next entry
            // starts from rest.
            Rigidbody SelfRigidbody = VehicleManager.Instance.Vehicles[i].SelfRigidbody;
            GameObject TrailerContainer = VehicleManager.Instance.Vehicles[i].TrailerContainer;

            // Trailer motion is zeroed before its container is hidden.
            if (TrailerContainer != null)
            {
                TrailerController TrailerScript = VehicleManager.Instance.Vehicles[i].TrailerControl;

                if (TrailerScript != null)
                {
                    Rigidbody TrailerRigidbody = TrailerScript.SelfRigidbody;
                    if (TrailerRigidbody != null)
                    {
                        TrailerRigidbody.velocity = Vector3.zero;
                        TrailerRigidbody.angularVelocity = Vector3.zero;
                    }
                }

                TrailerContainer.SetActive(false);
            }

            SelfRigidbody.velocity = Vector3.zero;
            SelfRigidbody.angularVelocity = Vector3.zero;
            SelfRigidbody.drag = 0;

            if (VehicleManager.Instance.Vehicles[i].CarScript != null)
            {
                VehicleManager.Instance.Vehicles[i].CarScript.ResetVehicle();
            }

            VehicleManager.Instance.DestroyJoint(VehicleManager.Instance.Vehicles[i]);

            VehicleManager.Instance.Vehicles[i].Container.SetActive(false);
        }

        if (TrafficLaneManager.Instance != null)
        {
            TrafficLaneManager.Instance.DespawnAllTraffic();
            TrafficLaneManager.Instance.ClearMonitoredTransforms();
        }

        // A running mission is failed with a quit reason; otherwise the mission manager only
        // cleans up.
        if (FireMissionManager.Instance.IsInMission)
        {
            FireMissionManager.Instance.MissionFailed("Quit to menu", true);
        }
        else
        {
            FireMissionManager.Instance.Cleanup();
        }

        if (Joystick_NGUI.Instance != null)
        {
            Joystick_NGUI.Instance.ResetPosition();
        }

        if (InputManager.Instance != null)
        {
            // Zeroing the touch axes keeps the next session from starting with leftover steering
            // or throttle.
            InputManager.Instance.SetAxis("Vertical_TouchInput", 0);
            InputManager.Instance.SetAxis("Lean_TouchInput", 0);
            InputManager.Instance.SetAxis("Horizontal_TouchInput", 0);
            InputManager.Instance.SetAxis("Acceleration", 0);
        }
    }

    /// <summary>
    /// Runs on both losing and gaining focus. It recentres the joystick and zeroes the touch axes,
    /// so a touch cut off by the focus change leaves no input behind.
    /// </summary>
    void OnApplicationFocus(bool IsFocused)
    {
        if (Joystick_NGUI.Instance != null)
        {
            Joystick_NGUI.Instance.ResetPosition();
        }

        if (InputManager.Instance != null)
        {
            InputManager.Instance.SetAxis("Vertical_TouchInput", 0);
            InputManager.Instance.SetAxis("Lean_TouchInput", 0);
            InputManager.Instance.SetAxis("Horizontal_TouchInput", 0);
            InputManager.Instance.SetAxis("Acceleration", 0);
        }
    }

    public void CarDestroyed()
    {
        VehicleManager.Instance.FlipVehicle();
    }

    /// <summary>
    /// Moves the active vehicle and its trailer by an offset while keeping their momentum, snapping
    /// the car to the ground under the target point. The camera then moves by the same corrected
    /// offset. Without a CarScript, only the camera moves.
    /// </summary>
    public void SeamlessTeleport(Vector3 MovementAmount)
    {
        VehicleData Vehicle = VehicleManager.Instance.GetActiveVehicle();

        if (Vehicle.CarScript)
        {
            Vector3 CarLinearVelocity = Vehicle.CarScript.SelfRigidbody.velocity;
            Vector3 CarAngularVelocity = Vehicle.CarScript.SelfRigidbody.angularVelocity;

            // A vehicle without a trailer moves alone.
            bool HasTrailer = Vehicle.TrailerControl != null;
            Vector3 TrailerLinearVelocity = HasTrailer ? Vehicle.TrailerControl.SelfRigidbody.velocity : Vector3.zero;
            Vector3 TrailerAngularVelocity = HasTrailer ? Vehicle.TrailerControl.SelfRigidbody.angularVelocity : Vector3.zero;

            // The bodies are made kinematic for the move, then switched back with their saved
            // velocities, so motion carries on after the jump.
            Vehicle.CarScript.SelfRigidbody.isKinematic = true;
            if (HasTrailer)
                Vehicle.TrailerControl.SelfRigidbody.isKinematic = true;

            Vector3 NewPosition = Vehicle.CarScript.transform.position + MovementAmount;

            RaycastHit Hit;
            // Casts down from 10 units above the target. For example, a car at (0,5,0) moved by
            // (100,0,0) over ground at height 2 lands at (100,2,0), and MovementAmount becomes
            // (100,-3,0) for the trailer and camera. With no hit, the raw offset is kept.
            if (Physics.Raycast(NewPosition + Vector3.up * 10, Vector3.down, out Hit))
            {
                NewPosition = Hit.point;
                MovementAmount = NewPosition - Vehicle.CarScript.transform.position;
            }

            Vehicle.CarScript.SelfRigidbody.position = NewPosition;

            Vehicle.CarScript.SelfRigidbody.isKinematic = false;
            Vehicle.CarScript.SelfRigidbody.velocity = CarLinearVelocity;
            Vehicle.CarScript.SelfRigidbody.angularVelocity = CarAngularVelocity;

            if (HasTrailer)
            {
                // Moving the trailer by the same corrected amount keeps its offset from the car.
                Vehicle.TrailerControl.SelfRigidbody.position += MovementAmount;

                Vehicle.TrailerControl.SelfRigidbody.isKinematic = false;
                Vehicle.TrailerControl.SelfRigidbody.velocity = TrailerLinearVelocity;
                Vehicle.TrailerControl.SelfRigidbody.angularVelocity = TrailerAngularVelocity;
            }
        }

        CameraManager.Instance.SeamlessTeleport(MovementAmount);
    }

    public void ToggleBackscreen()
    {
        SetBackscreenState(!IsBackscreenOpen);
    }

    /// <summary>
    /// Acts only on a change. Opening saves the current pause state and pauses; closing restores
    /// that state, so a game paused before opening stays paused after closing. Banners are
    /// refreshed both ways.
    /// </summary>
    public void SetBackscreenState(bool BackscreenState)
    {
        if (IsBackscreenOpen != BackscreenState)
        {
            IsBackscreenOpen = BackscreenState;

            if (IsBackscreenOpen)
            {
                WasPausedBeforeBackscreen = IsPaused;

                SetPausedState(true);

                IAS_Manager.RefreshBanners(0, 1, false, null);

                ScreenManager.Instance.SetScreen(ScreenManager.ScreenType.Backscreen, false);
            }
            else
            {
                SetPausedState(WasPausedBeforeBackscreen);

                IAS_Manager.RefreshBanners(0, 1, false, null);

                ScreenManager.Instance.HideScreen(ScreenManager.ScreenType.Backscreen);
            }
        }
    }

    public void TogglePausedState()
    {
        SetPausedState(!IsPaused);
    }

    /// <summary>
    /// Acts only on a change, so a second pause cannot overwrite the saved time scale and mute
    /// state. Example: pausing at time scale 0.5 while unmuted sets the scale to 0 and mutes;
    /// unpausing returns it to 0.5, unmutes and resets TimeSincePaused.
    /// </summary>
    public void SetPausedState(bool PauseState)
    {
        if (IsPaused != PauseState)
        {
            IsPaused = PauseState;

            if (PauseState)
            {
                MutedStateBeforePause = IsMuted;
                TimescaleBeforePause = Time.timeScale;
                SetMutedState(true);

                Time.timeScale = 0;
            }
            else
            {
                SetMutedState(MutedStateBeforePause);
                Time.timeScale = TimescaleBeforePause;
                TimeSincePaused = 0;
            }
        }
    }

    /// <summary>
    /// Writes the exposed MasterVolume mixer parameter: -80 dB, the mixer's floor, when muted and 0
    /// dB otherwise; nothing is written when the state is unchanged.
    /// </summary>
    public void SetMutedState(bool MutedState)
    {
        if(IsMuted != MutedState)
        {
            IsMuted = MutedState;
            MainAudioMixer.SetFloat("MasterVolume", MutedState ? -80 : 0);
        }
    }

    /// <summary>
    /// Sends four session events that share a refuel and refill label. They carry the interstitial
    /// count, the banner count, and the session and total drive distance.
    /// </summary>
    void OnApplicationQuit()
    {
        GoogleAnalytics.Instance.LogEvent("Session Exit Stats", AnalyticsTotalRefuels + " Fuels, " + AnalyticsTotalWaterRefills + " Refills", AnalyticsTotalInterstitialImpressions.ToString() + " Interstitial Impressions", 0);
        GoogleAnalytics.Instance.LogEvent("Session Exit Stats", AnalyticsTotalRefuels + " Fuels, " + AnalyticsTotalWaterRefills + " Refills", AnalyticsTotalBannerImpressions.ToString() + " Banner Impressions", 0);
        GoogleAnalytics.Instance.LogEvent("Session Exit Stats", AnalyticsTotalRefuels + " Fuels, " + AnalyticsTotalWaterRefills + " Refills", VehicleManager.Instance.TotalDriveDistanceSession.ToString() + " Miles Driven (Session)", 0);
        GoogleAnalytics.Instance.LogEvent("Session Exit Stats", AnalyticsTotalRefuels + " Fuels, " + AnalyticsTotalWaterRefills + " Refills", VehicleManager.Instance.TotalDriveDistance.ToString() + " Miles Driven (Total)", 0);
    }

    public void OpenMoreGamesLink()
    {
        Application.OpenURL(MoreGamesURL);
    }

    /// <summary>
    /// The store page is built from the running app's identifier.
    /// </summary>
    public void OpenRateLink()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=" + Application.identifier);
    }
}
