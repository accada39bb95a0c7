/*
 * Builds the scene for Program: Build sets the device culture and platform, then Make creates
 * every object under an inactive root and turns the root on once all fields are wired. Make builds
 * the managers first, then the camera, the two maps with waypoint lanes and effects, the prefabs,
 * the player vehicles with trailers, the walking player and the UI. GameManager's fields are set
 * last. The helpers Widget, Text and Btn record what they make in UIObjects and Labels, which
 * Program uses to find command targets and ScreenPrinter uses to read label text. Lane,
 * MakePedestrian, MakeVehicle and MakeWheel build the repeated parts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// The objects the game's Unity scene holds, built with the game's classes and wired as the
/// inspector wires them. Everything is built under an inactive root and woken at the end, managers
/// first, so every Instance is set before another script's Awake, OnEnable or Start asks for it.
/// Prefabs (traffic car, pedestrian, cargo) sit under a holder that never wakes, as assets do.
/// </summary>
public class Scene
{
	/// <summary>
	/// Prefabs is never parented to Root, so turning Root on in Build leaves it and its children
	/// asleep.
	/// </summary>
	public GameObject Root, Prefabs, UI;
	public GameManager Game;
	public CameraManager Cameras;
	public FireMissionManager Missions;
	public VehicleManager Vehicles;
	public ScreenManager Screens;
	public InputManager Inputs;
	public SaveDataManager Saves;
	public TrafficLaneManager Traffic;
	public PlayerHandler Player;
	/// <summary>
	/// The same groups as Missions.FireGroups, in the order they were built.
	/// </summary>
	public List<FireGroupHandler> Places = new List<FireGroupHandler>();
	/// <summary>
	/// Every label made through Text, in creation order; the CashUpdate labels are read back as the
	/// last entry.
	/// </summary>
	public List<UILabel> Labels = new List<UILabel>();
	/// <summary>
	/// Filled by Widget, and so by Btn and Pedal too. Labels are not entered here, and a later
	/// widget with the same name replaces the earlier one.
	/// </summary>
	public Dictionary<string, GameObject> UIObjects = new Dictionary<string, GameObject>();

	/// <summary>A named UI object (button, pedal, joystick, bar, drag area), or null.</summary>
	public GameObject Button(string Name)
	{
		GameObject Found;
		return UIObjects.TryGetValue(Name, out Found) ? Found : null;
	}

	public UILabel Label(string Name)
	{
		// First label with that name, or null if there is none.
		return Labels.Find(L => L.name == Name);
	}

	// Layers of the project (TrailerController and the traffic name "Bike" and "AIVehicles").
	static int Layer(string Name) { return LayerMask.NameToLayer(Name); }
	/// <summary>
	/// ORs one bit per layer. If the layers were 8 and 9, the mask would be 0x300.
	/// </summary>
	static LayerMask Mask(params string[] Names)
	{
		int Bits = 0;
		foreach (string N in Names) Bits |= 1 << Layer(N);
		// The int converts to LayerMask implicitly.
		return Bits;
	}

	static GameObject Obj(string Name, Transform Parent, Vector3 Position = default(Vector3))
	{
		GameObject O = new GameObject(Name);
		// Parented without keeping the world position, so Position is local to the parent.
		if (Parent != null) O.transform.SetParent(Parent, false);
		O.transform.localPosition = Position;
		return O;
	}

	static BoxCollider Box(GameObject O, Vector3 Center, Vector3 Size)
	{
		BoxCollider B = O.AddComponent<BoxCollider>();
		B.center = Center;
		B.size = Size;
		return B;
	}

	static Rigidbody Body(GameObject O, float Mass, bool Kinematic)
	{
		Rigidbody R = O.AddComponent<Rigidbody>();
		R.mass = Mass;
		R.isKinematic = Kinematic;
		// No solver here to hold a body on the ground, so nothing in the scene falls.
		R.useGravity = false;
		return R;
	}

	static AudioSource Audio(GameObject O, string Clip)
	{
		AudioSource A = O.AddComponent<AudioSource>();
		// Each source gets a blank clip named after what it plays.
		A.clip = Blank(Clip);
		return A;
	}

	// Missing art: blank placeholders.
	static AudioClip Blank(string Name) { AudioClip C = new AudioClip(); C.name = Name; return C; }
	/// <summary>
	/// Built on the Standard shader; only the name tells the materials apart.
	/// </summary>
	static Material Skin(string Name) { Material M = new Material(Shader.Find("Standard")); M.name = Name; return M; }

	// ---- UI helpers ----
	GameObject Widget(string Name, Transform Parent, bool Active = true)
	{
		GameObject O = Obj(Name, Parent);
		O.AddComponent<UISprite>();
		// Widgets can be created hidden; they are still registered, and Program's Target reports
		// them as not on screen.
		O.SetActive(Active);
		UIObjects[Name] = O;
		return O;
	}

	UILabel Text(string Name, Transform Parent, string Value = "")
	{
		GameObject O = Obj(Name, Parent);
		UILabel L = O.AddComponent<UILabel>();
		L.text = Value;
		// Added to Labels only, so Program cannot target a label with click or press.
		Labels.Add(L);
		return L;
	}

	static EventDelegate Call(MonoBehaviour Target, string Method, params object[] Args)
	{
		// Binds a method by name on Target with fixed arguments, evaluated now.
		return new EventDelegate(Target, Method, Args);
	}

	GameObject Btn(string Name, Transform Parent, params EventDelegate[] Actions)
	{
		GameObject O = Widget(Name, Parent);
		O.AddComponent<BoxCollider>();
		// The collider makes the widget hittable; the actions are added in the order given.
		O.AddComponent<ButtonHandler>().OnClickActions.AddRange(Actions);
		return O;
	}

	GameObject Pedal(string Name, Transform Parent, PlayerMovementButtonHandler.Type Type)
	{
		GameObject O = Widget(Name, Parent);
		O.AddComponent<PlayerMovementButtonHandler>().ButtonType = Type;
		return O;
	}

	static UITweener Flash(GameObject O)
	{
		TweenColor T = O.AddComponent<TweenColor>();
		T.to = new Color(1f, 0.8f, 0.2f, 1f);
		T.style = UITweener.Style.PingPong;
		// Starts disabled; it ping-pongs towards amber only once something enables it.
		T.enabled = false;
		return T;
	}

	public static Scene Build(RuntimePlatform Platform = RuntimePlatform.Android, bool LowQuality = false)
	{
		// The device's locale, as the phone would have it (money shows as $).
		CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
		Application.platform = Platform;
		Scene S = new Scene();
		// Make leaves Root inactive; turning it on here wakes the whole built tree.
		S.Make(LowQuality);
		S.Root.SetActive(true);
		return S;
	}

	void Make(bool LowQuality)
	{
		Root = new GameObject("Scene");
		// While Root is inactive, no component added below it runs Awake, OnEnable or Start.
		Root.SetActive(false);
		Transform R = Root.transform;
		Prefabs = new GameObject("Prefabs");
		Prefabs.SetActive(false);

		// ---- Managers, in the order their Awakes must run ----
		Transform M = Obj("Managers", R).transform;
		GameObject Services = Obj("Services", M);
		Services.AddComponent<AdMob_Manager>();
		Services.AddComponent<GoogleAnalytics>();
		IAB_Manager Billing = Services.AddComponent<IAB_Manager>();
		// Five product ids, one IABInventory each.
		foreach (string Sku in new[] { "premium", "premium_highprice", "premium_tv", "premium_price1", "premium_price2" })
			Billing.Items.Add(new IABInventory { sku = Sku });
		Obj("Quality", M).AddComponent<QualityThingie>().LowQuality = LowQuality;
		Saves = Obj("SaveDataManager", M).AddComponent<SaveDataManager>();
		Inputs = Obj("InputManager", M).AddComponent<InputManager>();
		SoundManager Sound = Obj("SoundManager", M).AddComponent<SoundManager>();
		// One blank clip per SoundList member, in enum order, so a member's value is its index
		// into Sounds.
		foreach (SoundManager.SoundList Clip in Enum.GetValues(typeof(SoundManager.SoundList)))
			Sound.Sounds.Add(Blank(Clip.ToString()));
		Sound.MusicSource = Sound.gameObject.AddComponent<AudioSource>();
		GameObject GameObj = Obj("GameManager", M);
		Game = GameObj.AddComponent<GameManager>();
		GameObj.AddComponent<CashManager>();
		GameObj.AddComponent<ControllerStopTimer>();
		Vehicles = Obj("VehicleManager", M).AddComponent<VehicleManager>();
		StuntManager Stunts = Obj("StuntManager", M).AddComponent<StuntManager>();
		Missions = Obj("FireMissionManager", M).AddComponent<FireMissionManager>();
		Missions.stuntManager = Stunts;
		Traffic = Obj("TrafficLaneManager", M).AddComponent<TrafficLaneManager>();
		Obj("CObjectManager", M).AddComponent<CObjectManager>();
		Obj("SuspensionLeechManager", M).AddComponent<SuspensionLeechManager>();
		Obj("AccelerometerManager", M).AddComponent<AccelerometerManager>();
		FuelManager Fuel = Obj("FuelManager", M).AddComponent<FuelManager>();
		PedGenerator Peds = Obj("PedGenerator", M).AddComponent<PedGenerator>();
		GameObject PedVoice = Obj("PedSounds", M);
		PedVoice.AddComponent<AudioSource>();
		PedSounds Voices = PedVoice.AddComponent<PedSounds>();
		// Two clips for each common line, and a single clip for fail and police.
		Voices.clips_female_greet = new[] { Blank("f_greet1"), Blank("f_greet2") };
		Voices.clips_male_greet = new[] { Blank("m_greet1"), Blank("m_greet2") };
		Voices.clips_female_letsgo = new[] { Blank("f_letsgo1"), Blank("f_letsgo2") };
		Voices.clips_male_letsgo = new[] { Blank("m_letsgo1"), Blank("m_letsgo2") };
		Voices.clips_female_ouch = new[] { Blank("f_ouch1"), Blank("f_ouch2") };
		Voices.clips_male_ouch = new[] { Blank("m_ouch1"), Blank("m_ouch2") };
		Voices.clips_female_thanks = new[] { Blank("f_thanks1"), Blank("f_thanks2") };
		Voices.clips_male_thanks = new[] { Blank("m_thanks1"), Blank("m_thanks2") };
		Voices.clips_female_woo = new[] { Blank("f_woo1"), Blank("f_woo2") };
		Voices.clips_male_woo = new[] { Blank("m_woo1"), Blank("m_woo2") };
		Voices.clips_female_fail = new[] { Blank("f_fail1") };
		Voices.clips_male_fail = new[] { Blank("m_fail1") };
		Voices.clips_female_police = new[] { Blank("f_police1") };
		Voices.clips_male_police = new[] { Blank("m_police1") };
		Screens = Obj("ScreenManager", M).AddComponent<ScreenManager>();
		IngameMessageManager Messages = Obj("IngameMessageManager", M).AddComponent<IngameMessageManager>();
		MessagePopupManager Popups = Obj("MessagePopupManager", M).AddComponent<MessagePopupManager>();

		// ---- Main camera: body for the chase camera, water detection for the underwater overlay, rain above it ----
		GameObject CamObj = Obj("Main Camera", R, new Vector3(0, 6, -14));
		CamObj.tag = "MainCamera";
		Camera MainCam = CamObj.AddComponent<Camera>();
		// Kinematic, so the camera carries a body without being pushed by physics.
		Body(CamObj, 1, true);
		WaterDetectionHandler Water = CamObj.AddComponent<WaterDetectionHandler>();
		LimitRenderDistance Limits = CamObj.AddComponent<LimitRenderDistance>();
		// Objects on the AIVehicles layer get a render limit of 300 m.
		Limits.RenderLimitData.Add(new LayerRenderLimitData { LayerName = "AIVehicles", RenderDistance = 300 });
		Cameras = CamObj.AddComponent<CameraManager>();
		Cameras.MainCamera = MainCam;
		Cameras.SkyboxTransform = Obj("Skybox", CamObj.transform).transform;
		// Rain sits under Root, not the camera, and follows it 10 m above.
		FollowTransform Rain = Obj("Rain", R).AddComponent<FollowTransform>();
		Rain.FollowObject = CamObj.transform;
		Rain.Offset = new Vector3(0, 10, 0);

		// ---- Map 0 ----
		GameObject Map = Obj("Map0", R);
		Transform MapT = Map.transform;
		GameObject Ground = Obj("Ground", MapT, new Vector3(0, -0.5f, 0));
		// A 1000 by 1000 m box centred 0.5 m down, so its top is at y = 0.
		Box(Ground, Vector3.zero, new Vector3(1000, 1, 1000));
		// The water surface is 3 m below the ground, 400 m up the main street.
		Water.WaterSurface = Obj("Harbour Water", MapT, new Vector3(0, -3, 400)).transform;
		Transform Spawn = Obj("Spawn", MapT).transform;

		// Taxi places on the main street, 60 m apart, the spawn 60 m before the first.
		Transform Fires = Obj("Fires", MapT).transform;
		string[] PlaceNames = { "Central Station", "City Hall", "Harbour" };
		for (int i = 0; i < PlaceNames.Length; i++)
		{
			// The places stand at z = 60, 120 and 180 m, and each one's MissionPrompt is its place
			// name.
			GameObject Place = Obj("Place" + i, Fires, new Vector3(0, 0, 60 * (i + 1)));
			FireGroupHandler Group = Place.AddComponent<FireGroupHandler>();
			Group.MissionPrompt = PlaceNames[i];
			Group.pickupSpot = Obj("PickupSpot", Place.transform);
			Group.pickupSpot.AddComponent<MeshRenderer>();
			// The pickup spot starts hidden; the passenger spot stands 4 m to its right.
			Group.pickupSpot.SetActive(false);
			GameObject Waiting = Obj("PassengerSpot", Place.transform, new Vector3(4, 0, 0));
			Waiting.AddComponent<MeshRenderer>();
			Group.pedestrianTransporter = Waiting.AddComponent<PedestrianTransporter>();
			Missions.FireGroups.Add(Group);
			Places.Add(Group);
		}

		// Scenery: a building and a fence the grid shows and hides, props that wake when hit.
		GameObject Building = Obj("Building", MapT, new Vector3(-30, 0, 100));
		// A 20 by 20 by 30 m box centred 10 m up, so it stands on the ground.
		Box(Building, new Vector3(0, 10, 0), new Vector3(20, 20, 30));
		Building.AddComponent<MeshRenderer>();
		Building.AddComponent<CobjectBuilding>();
		GameObject Fence = Obj("Fence", MapT, new Vector3(12, 0, 90));
		Box(Fence, new Vector3(0, 0.9f, 0), new Vector3(5.2f, 1.8f, 0.2f));
		// Kinematic body of mass 50 on the fence.
		Body(Fence, 50, true);
		Fence.AddComponent<MeshRenderer>();
		Fence.AddComponent<FenceCollider>();
		GameObject Props = Obj("Props", MapT);
		UnfreezeManager Unfreeze = Props.AddComponent<UnfreezeManager>();
		List<UnfreezeOnCollision> Crates = new List<UnfreezeOnCollision>();
		for (int i = 0; i < 2; i++)
		{
			// Two crates at z = 30 and 33 m. Their bodies are not kinematic, with mass 20 and no
			// gravity.
			GameObject Crate = Obj("Crate" + i, Props.transform, new Vector3(12, 0.5f, 30 + 3 * i));
			Box(Crate, Vector3.zero, Vector3.one);
			Body(Crate, 20, false);
			Crate.AddComponent<MeshRenderer>();
			Crates.Add(Crate.AddComponent<UnfreezeOnCollision>());
		}
		Unfreeze.UnfreezeRigidbodies = Crates.ToArray();

		// Traffic: two lanes (one each way) around the block, 80 waypoints each, so 120 cars fit
		// and still have free points to move on to.
		Transform LanesT = Obj("Lanes", MapT).transform;
		// The reversed lane is 145 m out from the centre against 150 m, so it runs 5 m inside the
		// other. With 80 points, each 300 m side gets 20 waypoints, 15 m apart.
		Lane(LanesT, 0, 0, 150, new Vector3(0, 0, 100), 80, false);
		Lane(LanesT, 1, 0, 145, new Vector3(0, 0, 100), 80, true);

		// ---- Map 1, 2 km east: its ground, spawn and one lane of traffic (hidden until chosen) ----
		GameObject Map1 = Obj("Map1", R, new Vector3(2000, 0, 0));
		Box(Obj("Ground", Map1.transform, new Vector3(0, -0.5f, 0)), Vector3.zero, new Vector3(400, 1, 400));
		Transform Spawn1 = Obj("Spawn", Map1.transform).transform;
		// Lane 2 belongs to map 1: half size 100 m and 40 points, so 10 per side, 20 m apart.
		Lane(Obj("Lanes", Map1.transform).transform, 2, 1, 100, new Vector3(0, 0, 60), 40, false);
		// Hidden after its children are built, so none of them wakes with Root.
		Map1.SetActive(false);

		// Effects: the road's scrolling markings, a fountain's cascade, a shop window that fades
		// as the player comes near, a street light's glow facing the player, fireworks. Further
		// on: rain over the camera, a glow under the taxi, the showroom turning, messages fading in.
		Material RoadPaint = Skin("road_markings");
		GameObject Road = Obj("Road", MapT, new Vector3(0, 0.01f, 100));
		Road.AddComponent<MeshRenderer>().sharedMaterial = RoadPaint;
		// The renderer and the scroller share one material instance.
		Road.AddComponent<TextureScrollerRoads>().targMaterial = RoadPaint;
		GameObject Fountain = Obj("Fountain", MapT, new Vector3(-12, 0, 70));
		Fountain.AddComponent<MeshRenderer>().sharedMaterial = Skin("cascade");
		TextureAnimatorCascade Cascade = Fountain.AddComponent<TextureAnimatorCascade>();
		Cascade.Speed = new Vector2(0, 0.5f);
		Cascade.frameSkip = 2;
		GameObject Window = Obj("ShopWindow", MapT, new Vector3(-8, 1.5f, 130));
		Window.AddComponent<MeshRenderer>().sharedMaterial = Skin("window_glass");
		// The fader gets the very material the window renders with.
		Window.AddComponent<TextureFader>().fadeMaterial = Window.GetComponent<MeshRenderer>().sharedMaterial;
		Obj("StreetLightGlow", MapT, new Vector3(6, 5, 50)).AddComponent<BillboardToPlayer>();
		GameObject Fireworks = Obj("Fireworks", MapT, new Vector3(0, 30, 300));
		Fireworks.AddComponent<ResetExplosion>();
		Obj("Explosion", Fireworks.transform).AddComponent<ParticleSystem>();

		// ---- Prefabs (never woken themselves; clones are) ----
		GameObject Car = Obj("TrafficCar", Prefabs.transform);
		Car.tag = "AI";
		// The traffic car is tagged AI and put on the AIVehicles layer, which the camera's render
		// limit and the player's obstacle mask use.
		Car.layer = Layer("AIVehicles");
		Box(Car, new Vector3(0, 0.8f, 0), new Vector3(1.9f, 1.6f, 4.4f));
		VehicleRefData CarRef = Car.AddComponent<VehicleRefData>();
		// Kinematic body of mass 1200.
		CarRef.Rigidbody = Body(Car, 1200, true);
		CarRef.ColliderObj = Car;
		CarRef.HornAudio = Audio(Car, "horn");
		Car.AddComponent<MeshRenderer>();
		CarRef.CarHandlerScript = Car.AddComponent<AICarHandler>();
		Traffic.CarPrefabs.Add(Car);

		// One female and one male prefab for the generator.
		Peds.pedestrians = new List<Pedestrian> { MakePedestrian("Pedestrian", Prefabs.transform, Vector3.zero, true), MakePedestrian("PedestrianMale", Prefabs.transform, Vector3.zero, false) };
		// A bystander at the left kerb of the main street, past the harbour, idling where a car can hit him.
		MakePedestrian("Bystander", MapT, new Vector3(-1.8f, 0, 220), false).autoplayIdle = true;

		GameObject Cargo = Obj("CargoBox", Prefabs.transform);
		Box(Cargo, Vector3.zero, new Vector3(0.8f, 0.8f, 0.8f));
		Body(Cargo, 30, true);
		Cargo.AddComponent<MeshRenderer>();

		// ---- Player vehicles, parked on the spawn with their trailers behind (EnterGame hides them) ----
		Vehicles.Vehicles.Add(MakeVehicle(R, "Taxi", Cargo, 25f));
		VehicleData Limo = MakeVehicle(R, "Limo", Cargo, 30f);
		Limo.unlockAt200Dollars = true;
		Limo.MilageNeededToUse = 5;
		Limo.JobsNeededToUse = 3;
		Limo.WaterCapacity = 0.8f;
		Vehicles.Vehicles.Add(Limo);
		GameObject Glow = Obj("TaxiGlow", R);
		FollowSmooth Follow = Glow.AddComponent<FollowSmooth>();
		// The glow's body follows the taxi's body.
		Follow.myBody = Body(Glow, 1, true);
		Follow.targetBody = Vehicles.Vehicles[0].SelfRigidbody;

		// ---- The walking player with the hose and its water ----
		GameObject Hose = Obj("Hose", R);
		// Hose rope length up to 20.
		Hose.AddComponent<RopeHandler>().MaxRopeDistance = 20;
		GameObject PlayerObj = Obj("Player", R, new Vector3(-2.5f, 1.5f, 0));
		PlayerObj.tag = "Player";
		Player = PlayerObj.AddComponent<PlayerHandler>();
		Player.CameraTransform = Obj("Eyes", PlayerObj.transform, new Vector3(0, 0.2f, 0)).transform;
		Player.FireHose = Obj("Nozzle", PlayerObj.transform, new Vector3(0.3f, -0.3f, 0.5f)).transform;
		GameObject Spray = Obj("Water", Player.FireHose);
		Player.WaterSystem = Spray.AddComponent<ParticleSystem>();
		ParticleSystem.EmissionModule Emission = Player.WaterSystem.emission;
		// Particle modules are structs that write through to the system, so setting them on a
		// local copy takes effect: 60 particles per second with 0.3 gravity.
		Emission.rateOverTime = new ParticleSystem.MinMaxCurve(60f);
		ParticleSystem.MainModule Main = Player.WaterSystem.main;
		Main.gravityModifier = new ParticleSystem.MinMaxCurve(0.3f);
		Player.WaterHoseSound = Audio(PlayerObj, "hose");
		Player.WaterHoseSound.loop = true;
		Player.GroundLayers = Mask("Default");
		Player.ObstacleLayers = Mask("AIVehicles", "Bike");
		Player.ExitVehicleObstacleLayers = Mask("Default", "AIVehicles");
		// The walking player is built inactive.
		PlayerObj.SetActive(false);

		// Menu showroom model.
		GameObject Showroom = Obj("MenuTaxiModel", R, new Vector3(0, 0, -500));
		Showroom.AddComponent<MeshRenderer>();
		Showroom.AddComponent<TestRotate>();

		// Takes Showroom so the quit buttons can show it again.
		MakeUI(R, Messages, Popups, Fuel, Showroom);

		// ---- GameManager's inspector ----
		Game.MainAudioMixer = new AudioMixer();
		Game.AskControlSelectionFirstLaunch = true;
		// The list order gives the map index, matching SetMap 0 and 1 on the menu buttons; the
		// spawns follow the same order.
		Game.MapObjects.AddRange(new[] { Map, Map1 });
		Game.SpawnPositions.AddRange(new[] { Spawn, Spawn1 });
		Game.Player = Player;
		Game.Hose = Hose;
		Game.menuModels = new[] { Showroom };
	}

	// A looped lane of Count waypoints round a square (Half from Centre), for map MapId.
	void Lane(Transform Parent, int Id, int MapId, float Half, Vector3 Centre, int Count, bool Reversed)
	{
		Transform Lane = Obj("Lane" + Id, Parent).transform;
		// Corners in order (-H,-H), (-H,H), (H,H), (H,-H): up z, along +x, down z, back along -x.
		// Reversed walks them the other way.
		Vector3[] Corners = { new Vector3(-Half, 0, -Half), new Vector3(-Half, 0, Half), new Vector3(Half, 0, Half), new Vector3(Half, 0, -Half) };
		if (Reversed) Array.Reverse(Corners);
		for (int i = 0; i < Count; i++)
		{
			// T runs over [0, 4); its whole part picks the edge and its fraction the point along
			// it. With Count 80 and i = 30, T = 1.5: halfway from (-H,H) to (H,H).
			float T = i * 4f / Count;
			int Side = (int)T;
			// The modulo closes the loop: the last edge runs from corner 3 back to corner 0.
			Vector3 From = Corners[Side], To = Corners[(Side + 1) % 4];
			GameObject Point = Obj("Waypoint", Lane, Centre + Vector3.Lerp(From, To, T - Side));
			// Each waypoint faces along its edge, in the lane's direction of travel.
			Point.transform.rotation = Quaternion.LookRotation(To - From);
			Waypoint W = Point.AddComponent<Waypoint>();
			// m_Index holds the map id.
			W.m_Index = MapId;
			// A reversed lane's waypoints are marked loc_left; the others are marked loc_right.
			W.m_Location = Reversed ? Waypoint.WaypointLocation.loc_left : Waypoint.WaypointLocation.loc_right;
		}
		Traffic.Lanes.Add(Lane);
	}

	static Pedestrian MakePedestrian(string Name, Transform Parent, Vector3 Position, bool Female)
	{
		GameObject Ped = Obj(Name, Parent, Position);
		Pedestrian Script = Ped.AddComponent<Pedestrian>();
		// Two skin and two hair materials each.
		Script.availableSkins = new List<Material> { Skin("skin_light"), Skin("skin_dark") };
		Script.availableHair = new List<Material> { Skin("hair_brown"), Skin("hair_blond") };
		Script.isFemale = Female;
		GameObject Model = Obj("Model", Ped.transform);
		Model.AddComponent<SkinnedMeshRenderer>();
		Model.AddComponent<Animator>();
		// The model has a kinematic body of mass 70 and a 1.8 m tall box.
		Body(Model, 70, true);
		Box(Model, new Vector3(0, 0.9f, 0), new Vector3(0.5f, 1.8f, 0.4f));
		return Script;
	}

	VehicleData MakeVehicle(Transform R, string Name, GameObject Cargo, float TopSpeed)
	{
		VehicleData V = new VehicleData();
		V.BikeName = Name;
		GameObject Car = Obj(Name, R);
		Car.tag = "Player";
		// The car and its trailer go on the Bike layer; the player's exit check masks only Default
		// and AIVehicles.
		Car.layer = Layer("Bike");
		V.Container = Car;
		Box(Car, new Vector3(0, 0.9f, 0), new Vector3(2f, 1.6f, 4.6f));
		V.SelfRigidbody = Body(Car, 1200, false);
		EVP.VehicleController Drive = Car.AddComponent<EVP.VehicleController>();
		Drive.maxSpeedForward = TopSpeed;
		Drive.maxDriveForce = 6000;
		Drive.maxBrakeForce = 7200;
		List<EVP.Wheel> Wheels = new List<EVP.Wheel>();
		for (int w = 0; w < 4; w++)
			Wheels.Add(MakeWheel(Car.transform, "Wheel" + w, new Vector3(w % 2 == 0 ? -0.9f : 0.9f, 0.4f, w < 2 ? 1.5f : -1.5f), w < 2));
		Drive.wheels = Wheels.ToArray();
		Car.AddComponent<EVP.VehicleDamage>();
		Car.AddComponent<EVP.VehicleAudio>();
		Car.AddComponent<EVP.VehicleTireEffects>();
		Car.AddComponent<WaterCollisionHandler>();
		SuspensionLeech Leech = Car.AddComponent<SuspensionLeech>();
		// Straight lines from (-1, 0.5) to (1, 1.5) and from (-1, 0.8) to (1, 1.2); both give 1 at
		// 0.
		Leech.springCurve = AnimationCurve.Linear(-1, 0.5f, 1, 1.5f);
		Leech.dampCurvel = AnimationCurve.Linear(-1, 0.8f, 1, 1.2f);
		V.CarScript = Car.AddComponent<VehicleHandler>();
		V.Siren = Obj("Siren", Car.transform, new Vector3(0, 1.7f, 0)).AddComponent<SirenHandler>();
		V.Camera3rdPersonTransform = Obj("Camera3rdPerson", Car.transform, new Vector3(0, 3, -9)).transform;
		V.Camera1stPersonTransform = Obj("Camera1stPerson", Car.transform, new Vector3(-0.4f, 1.3f, 0.3f)).transform;
		V.HoseConnectionPoint = Obj("HoseConnection", Car.transform, new Vector3(0, 1, -2.3f)).transform;
		// Driver door on the left, one sphere-radius clear of the body and the ground.
		V.ExitTransform = Obj("Exit", Car.transform, new Vector3(-2.3f, 1.3f, 0.4f)).transform;
		Obj("Seat", Car.transform, new Vector3(0.4f, 0.8f, -0.3f)).AddComponent<SittingPos>();

		// The trailer sits under Root, not under the car, 7.2 m behind the spawn.
		GameObject Trailer = Obj(Name + "Trailer", R, new Vector3(0, 0, -7.2f));
		Trailer.layer = Layer("Bike");
		V.TrailerContainer = Trailer;
		Box(Trailer, new Vector3(0, 0.8f, 0), new Vector3(2f, 1.4f, 5f));
		Body(Trailer, 600, false);
		TrailerController T = Trailer.AddComponent<TrailerController>();
		T.ConnectedVehicleController = Drive;
		// The two trailer wheels sit 1.2 m behind its centre and do not steer.
		T.wheels = new[] { MakeWheel(Trailer.transform, "TrailerWheelL", new Vector3(-0.9f, 0.4f, -1.2f), false), MakeWheel(Trailer.transform, "TrailerWheelR", new Vector3(0.9f, 0.4f, -1.2f), false) };
		T.SpecialParts.Add(Obj("Loader", Trailer.transform, new Vector3(0, 0.6f, -2.5f)).transform);
		T.CustomCenterOfMass = Obj("CenterOfMass", Trailer.transform, new Vector3(0, 0.5f, 0)).transform;
		T.HydraulicSound = Audio(Trailer, "hydraulic");
		T.TrailerSnapSound = Audio(Trailer, "snap");
		T.TrailerRepairSound = Audio(Trailer, "repair");
		ItemSpawnerGroups Group = new ItemSpawnerGroups();
		for (int i = 0; i < 2; i++)
		{
			// Two cargo spawners at 1.9 m height, at z = -1 and 1, each with the cargo prefab.
			RandomItemSpawner Spawner = Obj("Cargo" + i, Trailer.transform, new Vector3(0, 1.9f, -1 + 2 * i)).AddComponent<RandomItemSpawner>();
			Spawner.ItemPrefabs.Add(Cargo);
			Group.ItemSpawners.Add(Spawner);
		}
		T.ItemSpawnerGroups.Add(Group);
		V.TrailerControl = T;
		V.CarScript.LinkedTrailer = Trailer;
		return V;
	}

	static EVP.Wheel MakeWheel(Transform Parent, string Name, Vector3 Position, bool Steer)
	{
		GameObject O = Obj(Name, Parent, Position);
		WheelCollider C = O.AddComponent<WheelCollider>();
		C.radius = 0.4f;
		C.suspensionDistance = 0.2f;
		// JointSpring is a struct, so it is copied, changed and assigned back. Without the
		// assignment the changes would be lost.
		JointSpring Spring = C.suspensionSpring;
		Spring.spring = 35000;
		Spring.damper = 4500;
		Spring.targetPosition = 0.5f;
		C.suspensionSpring = Spring;
		return new EVP.Wheel { wheelCollider = C, wheelTransform = Obj("Model", O.transform).transform, steer = Steer };
	}

	void MakeUI(Transform R, IngameMessageManager Messages, MessagePopupManager Popups, FuelManager Fuel, GameObject Showroom)
	{
		UI = Obj("UI Root", R);
		// The interface lives far from the world, so the buttons' colliders never touch a vehicle.
		UI.transform.position = new Vector3(0f, -10000f, 0f);
		Game.NGUIUIRoot = UI.AddComponent<UIRoot>();
		GameObject UICam = Obj("UICamera", UI.transform);
		Game.NGUIUICamera = UICam.AddComponent<Camera>();
		UICam.AddComponent<UICamera>();
		Transform U = UI.transform;

		// One container per screen, in ScreenType order. All start shown, so every widget wakes;
		// GameManager.Start shows the menu alone.
		string[] Names = Enum.GetNames(typeof(ScreenManager.ScreenType));
		Transform[] S = new Transform[Names.Length];
		for (int i = 0; i < Names.Length; i++)
		{
			S[i] = Obj(Names[i] + "Screen", U).transform;
			Screens.Screens.Add(S[i].gameObject);
		}
		// These fixed indices must match the ScreenType order, or widgets land on the wrong
		// screen.
		Transform Menu = S[0], ControlSelect = S[1], Pause = S[2], Loading = S[3], BikeSelect = S[4], Ingame = S[5], Back = S[6];
		GameManager G = Game;
		ScreenManager Sc = Screens;
		VehicleManager V = Vehicles;
		FireMissionManager F = Missions;

		// Menu
		Text("Title", Menu).gameObject.AddComponent<SetTitleText>();
		// The last entry in Labels is the label Text has just made.
		Text("MenuCash", Menu).gameObject.AddComponent<CashUpdate>().myLabel = Labels[Labels.Count - 1];
		Btn("Play", Menu, Call(G, "EnterGame"));
		Btn("Vehicles", Menu, Call(Sc, "SetScreen", ScreenManager.ScreenType.BikeSelect, true));
		Btn("MapCity", Menu, Call(G, "SetMap", 0));
		Btn("MapCountry", Menu, Call(G, "SetMap", 1));
		Btn("MoreGames", Menu, Call(G, "OpenMoreGamesLink"));
		Btn("Rate", Menu, Call(G, "OpenRateLink"));

		// Control select
		Text("ControlSelectTitle", ControlSelect, "How do you want to steer?");
		Btn("ControlButtons", ControlSelect, Call(G, "SetControlMethod", GameManager.ControlMethods.Joystick));
		Btn("ControlTilt", ControlSelect, Call(G, "SetControlMethod", GameManager.ControlMethods.Tilt));

		// Pause (with the settings)
		Text("PauseTitle", Pause, "Paused");
		Btn("Resume", Pause, Call(G, "SetPausedState", false), Call(Sc, "SetScreen", ScreenManager.ScreenType.Ingame, true));
		// Kept as a list because the VehicleSelect button reuses these actions.
		List<EventDelegate> Quit = new List<EventDelegate> { Call(G, "CleanupLevel"), Call(Sc, "SetScreen", ScreenManager.ScreenType.Menu, true) };
		// The lambda shows the showroom model again when leaving for the menu.
		Quit.Add(new EventDelegate(() => Showroom.SetActive(true)));
		Btn("QuitToMenu", Pause, Quit.ToArray());
		GameObject Handed = Btn("HandedMode", Pause, Call(G, "ToggleHandedMode"));
		// The label is a child of the HandedMode button.
		G.HandedModeLabel = Text("HandedModeLabel", Handed.transform);
		Btn("SettingsButtons", Pause, Call(G, "SetControlMethod", GameManager.ControlMethods.Joystick));
		Btn("SettingsTilt", Pause, Call(G, "SetControlMethod", GameManager.ControlMethods.Tilt));
		GameObject Bar = Widget("SensitivityBar", Pause);
		UIScrollBar Scroll = Bar.AddComponent<UIScrollBar>();
		Scroll.backgroundWidget = Bar.GetComponent<UISprite>();
		Scroll.foregroundWidget = Widget("SensitivityFill", Bar.transform).GetComponent<UISprite>();
		// The fill is anchored to the bar it fills.
		Scroll.foregroundWidget.rightAnchor.target = Bar.transform;
		Bar.AddComponent<SensitivityBarHandler>();

		// Loading
		Text("LoadingLabel", Loading, "Loading...");

		// Vehicle select: one card a vehicle
		BikeSelectUpdater Cards = BikeSelect.gameObject.AddComponent<BikeSelectUpdater>();
		Cards.MilesDrivenLabel = Text("MilesDriven", BikeSelect);
		for (int i = 0; i < 2; i++)
		{
			Transform Card = Obj("Vehicle" + i, BikeSelect).transform;
			BikeSelection B = new BikeSelection();
			B.BackgroundCar = Obj("CardCar" + i, Card);
			// The bottom label and the select button sit on the card's car, which shows only while the card can be driven.
			B.BottomLabel = Text("Bottom" + i, B.BackgroundCar.transform);
			B.TopSpeedValue = Text("TopSpeed" + i, Card);
			B.WaterCapacityValue = Text("Capacity" + i, Card);
			B.MileageValue = Text("Mileage" + i, Card);
			GameObject SpeedBar = Widget("SpeedBar" + i, Card);
			B.TopSpeedInnerBar = Widget("SpeedFill" + i, SpeedBar.transform).GetComponent<UISprite>();
			B.TopSpeedInnerBar.rightAnchor.target = SpeedBar.transform;
			GameObject CapBar = Widget("CapacityBar" + i, Card);
			B.WaterCapacityInnerBar = Widget("CapacityFill" + i, CapBar.transform).GetComponent<UISprite>();
			B.WaterCapacityInnerBar.rightAnchor.target = CapBar.transform;
			// A locked card is covered by its overlay (with the unlock label): a tap there starts the Pro purchase.
			B.LockOverlay = Btn("Locked" + i, Card, Call(G, "PurchasePro"));
			B.UnlockMethodLabel = Text("Unlock" + i, B.LockOverlay.transform);
			// Locked cards start with the overlay hidden.
			B.LockOverlay.SetActive(false);
			Cards.BikeOptions.Add(B);
			// Call evaluates i when it runs, so each button selects its own vehicle index.
			Btn("SelectVehicle" + i, B.BackgroundCar.transform, Call(V, "SelectVehicle", i), Call(Sc, "SetScreen", ScreenManager.ScreenType.Menu, true));
		}
		Btn("BikeSelectBack", BikeSelect, Call(Sc, "SetScreen", ScreenManager.ScreenType.Menu, true));

		// In game
		Text("Cash", Ingame).gameObject.AddComponent<CashUpdate>().myLabel = Labels[Labels.Count - 1];
		GameObject DragArea = Widget("DragArea", Ingame);
		DragArea.AddComponent<PlayerDragListener>();
		Btn("Pause", Ingame, Call(Sc, "SetScreen", ScreenManager.ScreenType.Pause, true), Call(G, "SetPausedState", true));
		Fuel.FuelContainer = Widget("FuelBar", Ingame);
		Fuel.WaterbarContainer = Widget("WaterBar", Ingame);

		GameObject Tip = Obj("Tip", Ingame);
		TipUpdate TipUI = Tip.AddComponent<TipUpdate>();
		TipUI.cashLabel = Text("TipValue", Tip.transform);
		TipUI.additionLabel = Text("TipReason", Tip.transform);
		TipUI.additionValue = Text("TipChange", Tip.transform);
		G.tipContainer = Tip;

		F.MissionTimeContainer = Widget("MissionTime", Ingame);
		// MissionTimeLeft and MissionDistance are in ScreenPrinter's Busy set, so they print at
		// most once a second.
		F.MissionTimeRemainingLabel = Text("MissionTimeLeft", F.MissionTimeContainer.transform);
		F.MissionTimeRemainingInner = Widget("MissionTimeBar", F.MissionTimeContainer.transform).GetComponent<UISprite>();
		F.MissionTimeRemainingInner.rightAnchor.target = F.MissionTimeContainer.transform;
		F.MissionArrowContainer = Obj("MissionArrow", Ingame);
		F.MissionArrowTransform = Widget("Arrow", F.MissionArrowContainer.transform).transform;
		F.MissionDistanceLabel = Text("MissionDistance", F.MissionArrowContainer.transform);
		F.MissionBriefContainer = Obj("MissionBrief", Ingame);
		F.MissionBriefLabel = Text("MissionBriefText", F.MissionBriefContainer.transform);
		F.MissionBriefIcon = Widget("MissionBriefIcon", F.MissionBriefContainer.transform).GetComponent<UISprite>();
		F.MissionPromptContainer = Obj("MissionPrompt", Ingame);
		F.MissionPromptLabel = Text("MissionPromptText", F.MissionPromptContainer.transform);
		F.MissionPromptIcon = Widget("MissionPromptIcon", F.MissionPromptContainer.transform).GetComponent<UISprite>();
		GameObject Accept = Btn("Accept", F.MissionPromptContainer.transform, Call(F, "AcceptMission"));
		GameObject Decline = Btn("Decline", F.MissionPromptContainer.transform, Call(F, "DeclineMission"));
		// The key prompts show only in controller mode (the game's SetControllerUIMode turns them on).
		foreach (UILabel Key in new[] { Text("AcceptKey", Accept.transform, "Accept"), Text("DeclineKey", Decline.transform, "Decline") })
		{
			// The action is chosen by the label's name.
			Key.gameObject.AddComponent<ControllerPrompt>().Action = Key.name == "AcceptKey" ? ControllerPrompt.ButtonAction.AcceptMission : ControllerPrompt.ButtonAction.DeclineMission;
			G.ControllerInputEnableObjects.Add(Key.gameObject);
			// Built hidden and kept in ControllerInputEnableObjects.
			Key.gameObject.SetActive(false);
		}
		F.MissionPromptContainer.SetActive(false);
		F.UICameraBorder = Widget("UICameraBorder", Ingame, false);

		// Tutorials, indexed by FireMissionManager's TUTORIAL_ ids.
		string[] Touch = { "Tap Accept to take the job!", "Tap the door button to get out!", "Tap the hose button to spray!", "Well done! Tap the door to get back in!", "Tap the door to get back in and try again!" };
		string[] Pad = { "Press [KEY] to accept", "Press [KEY] to get out", "Press [KEY] for the hose", "Press [KEY] to get back in", "Press [KEY] to get back in" };
		ControllerButtonPromptTutorial.PromptType[] PadTypes = { ControllerButtonPromptTutorial.PromptType.GetOut, ControllerButtonPromptTutorial.PromptType.GetOut, ControllerButtonPromptTutorial.PromptType.TurnOnHose, ControllerButtonPromptTutorial.PromptType.GetBackInPass, ControllerButtonPromptTutorial.PromptType.GetBackInFail };
		for (int i = 0; i < Touch.Length; i++)
		{
			UILabel T = Text("TutorialTouch" + i, Ingame, Touch[i]);
			T.gameObject.SetActive(false);
			F.TutorialsTouch.Add(T.gameObject);
			UILabel P = Text("TutorialPad" + i, Ingame, i == 0 ? "Press LSHIFT / LB to accept" : Pad[i]);
			if (i > 0) P.gameObject.AddComponent<ControllerButtonPromptTutorial>().Type = PadTypes[i];
			P.gameObject.SetActive(false);
			F.TutorialsController.Add(P.gameObject);
		}

		// Driving UI (touch controls inside it)
		GameObject Driving = Obj("DrivingUI", Ingame);
		G.VehicleModeUI.Add(Driving);
		Btn("GetOut", Driving.transform, Call(G, "SetVehicleMode", false));
		Btn("NextCamera", Driving.transform, Call(Cameras, "NextCameraAngle"));
		V.SpecialActionButtonSprite = Btn("SpecialAction", Driving.transform, Call(V, "ToggleSpecialAction")).GetComponent<UISprite>();
		V.SpecialActionButtonSprite.spriteName = "LowerLoader";
		V.RepairTrailerButton = Btn("RepairTrailer", Driving.transform, Call(V, "RepairTrailer"));
		G.RepairTrailerButtonFlash = Flash(V.RepairTrailerButton);
		V.RepairTrailerButton.SetActive(false);
		// The lambda looks up the active vehicle when the button is clicked, not when it is built.
		G.RespawnButtonFlash = Flash(Btn("Respawn", Driving.transform, new EventDelegate(() => V.GetActiveVehicle().CarScript.ResetVehicle()), Call(V, "RebuildJoint", null, false)));
		Btn("Flip", Driving.transform, Call(G, "CarDestroyed"));
		G.UnlinkTrailerButtonFlash = Flash(Btn("UnlinkTrailer", Driving.transform, new EventDelegate(() => V.DestroyJoint(V.GetActiveVehicle()))));
		// A copy of the quit actions plus the BikeSelect screen, so the showroom is shown again
		// here too.
		List<EventDelegate> ToSelect = new List<EventDelegate>(Quit);
		ToSelect.Add(Call(Sc, "SetScreen", ScreenManager.ScreenType.BikeSelect, true));
		G.BikeSelectFlash = Flash(Btn("VehicleSelect", Driving.transform, ToSelect.ToArray()));
		GameObject TouchUI = Obj("TouchControls", Driving.transform);
		G.ControllerInputDisableObjects.Add(TouchUI);
		G.ButtonControlsContainer = Obj("ButtonControls", TouchUI.transform);
		Transform Buttons = G.ButtonControlsContainer.transform;
		// Widget registers "Joystick" before the right-hand side runs, so the lookup finds the new
		// joystick.
		Widget("Joystick", Buttons).AddComponent<Joystick_NGUI>().Thumb = Widget("JoystickThumb", UIObjects["Joystick"].transform).transform;
		// Two pedal sets, one for each handedness list.
		GameObject Right = Obj("PedalsRight", Buttons), Left = Obj("PedalsLeft", Buttons);
		Pedal("Gas", Right.transform, PlayerMovementButtonHandler.Type.MoveForward);
		Pedal("Brake", Right.transform, PlayerMovementButtonHandler.Type.MoveBackward);
		Pedal("GasLeft", Left.transform, PlayerMovementButtonHandler.Type.MoveForward);
		Pedal("BrakeLeft", Left.transform, PlayerMovementButtonHandler.Type.MoveBackward);
		G.RightHandedObjects.Add(Right);
		G.LeftHandedObjects.Add(Left);
		G.TiltControlsContainer = Obj("TiltControls", TouchUI.transform);
		Pedal("TiltGas", G.TiltControlsContainer.transform, PlayerMovementButtonHandler.Type.MoveForward);
		Pedal("TiltBrake", G.TiltControlsContainer.transform, PlayerMovementButtonHandler.Type.MoveBackward);
		GameObject Hints = Obj("ControllerHints", Driving.transform);
		Text("ControllerHintText", Hints.transform, "W/S drive, A/D steer, C camera, ESC pause");
		G.ControllerInputEnableObjects.Add(Hints);
		Hints.SetActive(false);

		// Walking UI
		GameObject Walking = Obj("WalkingUI", Ingame);
		G.WalkingModeUI.Add(Walking);
		Btn("GetIn", Walking.transform, Call(G, "SetVehicleMode", true));
		Btn("HoseButton", Walking.transform, Call(Player, "ToggleHose"));
		Pedal("WalkForward", Walking.transform, PlayerMovementButtonHandler.Type.MoveForward);
		Pedal("WalkBack", Walking.transform, PlayerMovementButtonHandler.Type.MoveBackward);
		Pedal("WalkLeft", Walking.transform, PlayerMovementButtonHandler.Type.MoveLeft);
		Pedal("WalkRight", Walking.transform, PlayerMovementButtonHandler.Type.MoveRight);
		// Walking controls start hidden.
		Walking.SetActive(false);

		// Back screen (laid over the others)
		Text("BackTitle", Back, "Leave the game?");
		// Quits straight away, with no further confirmation.
		Btn("ExitYes", Back, new EventDelegate(Application.Quit));
		Btn("ExitNo", Back, Call(G, "SetBackscreenState", false));
		Btn("BackMoreGames", Back, Call(G, "OpenMoreGamesLink"));

		// Overlays that live outside the screens
		GameObject Popup = Obj("Popup", U);
		Popups.PopupContainer = Popup;
		Popups.TitleLabel = Text("PopupTitle", Popup.transform);
		Popups.BodyLabel = Text("PopupBody", Popup.transform);
		Btn("PopupClose", Popup.transform, Call(Popups, "Close"));
		Popup.SetActive(false);
		GameObject Message = Obj("Message", U);
		Messages.MessageContainer = Message;
		Messages.MessageLabel = Text("MessageText", Message.transform);
		// Fades in from transparent white over 0.3 s.
		TweenColor FadeIn = Messages.MessageLabel.gameObject.AddComponent<TweenColor>();
		FadeIn.from = new Color(1f, 1f, 1f, 0f);
		FadeIn.duration = 0.3f;
		Messages.MessageLabel.gameObject.AddComponent<TweenOnEnable>();
		Message.SetActive(false);
		// Created inactive, like the fade sprite below.
		Cameras.UnderwaterUIOverlay = Widget("UnderwaterOverlay", U, false);
		GameObject Fader = Obj("Fader", U);
		Fader.AddComponent<SuperFuntimeFadeScript>().targetSprite = Widget("FadeSprite", Fader.transform, false).GetComponent<UISprite>();
	}
}
