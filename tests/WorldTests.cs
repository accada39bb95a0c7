/*
 * Drives the world systems through scene objects and static singletons, then checks their state
 * after a set number of frames or seconds. Helpers build test objects inactive, so that fields can
 * be set before any component runs its startup code, and they place the camera by hand so that the
 * camera-driven systems (the grid, props, rain) see a known position. Some tests change static
 * state (the waypoint test-level flag, low quality, the current camera pose), and each test
 * asserts on what the earlier steps in that same test left behind, so the order of steps within a
 * test matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>World grid, fences and props, pedestrians, waypoints, effects, map select.</summary>
public class WorldTests : GameTest
{
	/// <summary>
	/// Read fresh on every use, so a camera swapped in by the scene is still the one moved and
	/// checked.
	/// </summary>
	Transform Cam { get { return Game.Cameras.MainCamera.transform; } }

	// The camera placed by hand (its manager off), then frames run.
	void Look(Vector3 From, float Yaw, float Time = 0f)
	{
		// The camera manager is switched off first; otherwise it could overwrite the hand-placed
		// pose on the next frame, and the grid and props would react to the vehicle's view
		// instead.
		Game.Cameras.enabled = false;
		Cam.position = From;
		Cam.rotation = Quaternion.Euler(0, Yaw, 0);
		// With no time given, one frame still runs, so camera-driven updates see the new pose at
		// least once before the caller asserts.
		if (Time > 0) Seconds(Time); else Frames(1);
	}

	/// <summary>
	/// The object is deactivated before components are added, so in Unity their Awake and OnEnable
	/// wait until the caller calls SetActive(true). Point and the plain pedestrian rely on this to
	/// set fields before registration or startup.
	/// </summary>
	static GameObject Make(string Name, Vector3 At, params Type[] Components)
	{
		GameObject O = new GameObject(Name);
		O.SetActive(false);
		O.transform.position = At;
		foreach (Type T in Components) O.AddComponent(T);
		return O;
	}

	/// <summary>
	/// Builds a gravity-free box body as a probe for collisions. Its tag is set while it is
	/// inactive, so tag checks on first contact already see it.
	/// </summary>
	static GameObject Block(Vector3 At, string Tag, Vector3 Velocity)
	{
		GameObject O = Make("Block", At, typeof(BoxCollider), typeof(Rigidbody));
		O.tag = Tag;
		O.GetComponent<Rigidbody>().useGravity = false;
		O.SetActive(true);
		// The velocity is set after activation, so the body is moving from the first physics step.
		// At 5 the fence stays up, and at 10 it falls.
		O.GetComponent<Rigidbody>().velocity = Velocity;
		return O;
	}

	/// <summary>
	/// In these cases the expected cells form rows of 24 cells, with positions outside the grid
	/// clamped to the edge. The origin gives 275, which is 11 × 24 + 11. The point (-3000, 100)
	/// clamps to column 0 of row 12, giving 288. The point (5000, 5000) gives the last cell, 575.
	/// </summary>
	[Theory]
	[InlineData(0f, 0f, 275)]
	[InlineData(-2000f, -2000f, 0)]
	[InlineData(-3000f, 100f, 288)]
	[InlineData(5000f, 5000f, 575)]
	[InlineData(-1800f, 0f, 265)]
	public void GridCellOfAPosition(float X, float Z, int Cell)
	{
		Assert.Equal(Cell, CObjectManager.Instance.getGridForPosition(X, Z));
	}

	[Fact]
	public void GridShowsAndHidesObjectsByTheCameraCell()
	{
		CObjectManager Grid = CObjectManager.Instance;
		Renderer Building = GameObject.Find("Building").GetComponent<Renderer>();
		Look(new Vector3(0, 10, 0), 0f, 2.4f);
		List<int> Active = Enumerable.Range(0, Grid.numGrids).Where(i => Grid.gridTimes[i] > 0).ToList();
		// These are the camera's cell, 275, and its eight neighbours. The rows above and below are
		// offset by ±24.
		Assert.Equal(new[] { 250, 251, 252, 274, 275, 276, 298, 299, 300 }, Active);
		Assert.True(Building.enabled);

		// Left behind: off 2.28 s later; back in view: on at once.
		Look(new Vector3(1000, 10, 1000), 0f, 2.2f);
		// At 2.2 s the building is still shown, and 0.1 s later it is hidden, so the timeout falls
		// between the two.
		Assert.True(Building.enabled);
		Seconds(0.1f);
		Assert.False(Building.enabled);
		// Coming back turns the building on within a single frame, with no delay like the one for
		// turning off.
		Look(new Vector3(0, 10, 0), 0f);
		Assert.True(Building.enabled);
	}

	[Fact]
	public void FenceFallsWhenHitHardAndIsRestoredWhenItsCellTurnsOff()
	{
		FenceCollider Fence = GameObject.Find("Fence").GetComponent<FenceCollider>();
		Vector3 Home = Fence.transform.position;
		Look(new Vector3(0, 10, 0), 0f);
		// While its cell is live, the fence is solid. Once it has been reset by its cell turning
		// off, it is a trigger (see below).
		Assert.False(Fence.GetComponent<BoxCollider>().isTrigger);

		GameObject Slow = Block(Home + new Vector3(0, 0.9f, -0.5f), "Untagged", new Vector3(0, 0, 5));
		Frames(2);
		Assert.False(Fence.isFalling);
		// The slow block is removed first, so the second, faster hit is the only contact that can
		// make the fence fall.
		UnityEngine.Object.Destroy(Slow);
		Frames(2);
		Block(Home + new Vector3(0, 0.9f, -0.5f), "Untagged", new Vector3(0, 0, 10));
		Frames(2);
		Assert.True(Fence.isFalling);
		Rigidbody Body = Fence.GetComponent<Rigidbody>();
		Assert.False(Body.isKinematic);
		Assert.True(Body.useGravity);
		// The body that hit is found above a part that has none.
		GameObject Car = Make("Car", Home, typeof(Rigidbody)), Bumper = Make("Bumper", Home);
		Bumper.transform.parent = Car.transform;
		Assert.Same(Car.GetComponent<Rigidbody>(), Fence.findRigidParent(Bumper.transform));

		// Leaving the cell for longer than its timeout puts the fence back at its starting
		// position and stops it falling.
		Look(new Vector3(1000, 10, 1000), 0f, 2.4f);
		Assert.False(Fence.isFalling);
		Assert.Equal(Home, Fence.transform.position);
		Assert.True(Fence.GetComponent<BoxCollider>().isTrigger);

		// Low quality: a fence switches itself off.
		QualityThingie.lowQuality = true;
		GameObject Low = Make("LowFence", Home, typeof(BoxCollider), typeof(FenceCollider));
		Low.SetActive(true);
		Frames(1);
		Assert.False(Low.activeSelf);
	}

	[Fact]
	public void PropsAreShownAndWakeWhenSeenAndUnfreezeOnlyForThePlayer()
	{
		GameObject Crate = GameObject.Find("Crate0");
		Rigidbody Body = Crate.GetComponent<Rigidbody>();
		Assert.True(Crate.GetComponent<Renderer>().enabled);

		// With the camera facing away (yaw 180), the crate sleeps: it is kinematic and its
		// collider is off. Turning to face it wakes it.
		Look(new Vector3(12, 2, 20), 180f);
		Assert.True(Body.isKinematic);
		Assert.False(Crate.GetComponent<Collider>().enabled);
		Look(new Vector3(12, 2, 20), 0f);
		Assert.False(Body.isKinematic);
		Assert.True(Crate.GetComponent<Collider>().enabled);

		UnityEngine.Object.Destroy(Block(Crate.transform.position + new Vector3(0, 0, -0.9f), "Untagged", Vector3.zero));
		Frames(2);
		// A touch from an untagged body leaves every constraint frozen. Only a body tagged Player
		// releases them and turns gravity on.
		Assert.Equal(RigidbodyConstraints.FreezeAll, Body.constraints);
		Block(Crate.transform.position + new Vector3(0, 0, -0.9f), "Player", Vector3.zero);
		Frames(1);
		Assert.Equal(RigidbodyConstraints.None, Body.constraints);
		Assert.True(Body.useGravity);
	}

	[Fact]
	public void DrawDistanceIsSetPerLayer()
	{
		float[] Distances = Game.Cameras.MainCamera.layerCullDistances;
		int Traffic = LayerMask.NameToLayer("AIVehicles");
		Assert.Equal(300f, Distances[Traffic]);
		// Unity treats 0 as using the camera's far clip plane, so only the traffic layer has its
		// own limit.
		Assert.All(Distances.Where((D, i) => i != Traffic), D => Assert.Equal(0f, D));

		// A name that is no layer is passed over; the others still apply.
		GameObject Other = Make("OtherCamera", Vector3.zero, typeof(Camera), typeof(LimitRenderDistance));
		LimitRenderDistance Limit = Other.GetComponent<LimitRenderDistance>();
		Limit.RenderLimitData.Add(new LayerRenderLimitData { LayerName = "Trafic" });
		Limit.RenderLimitData.Add(new LayerRenderLimitData { LayerName = "AIVehicles", RenderDistance = 50f });
		// The limits are read when the component is enabled, so one activation applies the valid
		// entry, 50, to the traffic layer.
		Other.SetActive(true);
		Assert.Equal(50f, Other.GetComponent<Camera>().layerCullDistances[Traffic]);
	}

	[Fact]
	public void PassengerGetsANameLooksAnimationsAndRagdoll()
	{
		FireMissionManager M = Game.Missions;
		bool[] Seen = new bool[2];
		for (int i = 0; i < 40; i++)
		{
			M.RandomizePedestrian();
			bool Female = M.basePedestrian.isFemale;
			Seen[Female ? 1 : 0] = true;
			Assert.Matches(Female ? "^(Mrs|Miss|Ms|Dr) [A-Z][a-z]+$" : "^(Mr|Dr) [A-Z][a-z]+$", M.pedName);
			Material[] Looks = M.basePedestrian.myRenderer.materials;
			Assert.Contains(Looks[0].name, new[] { "skin_light", "skin_dark" });
			Assert.Contains(Looks[1].name, new[] { "hair_brown", "hair_blond" });
		}

		Assert.Equal(new[] { true, true }, Seen);
		Pedestrian P = M.basePedestrian;
		P.Idle();
		Assert.Contains(P.myAnimator.CurrentState, new[] { "idle1", "idle2" });
		P.Emote();
		Assert.Contains(P.myAnimator.CurrentState, new[] { "cheer", "claphands" });
		P.sit();
		Assert.Equal("sitting", P.myAnimator.CurrentState);
		Assert.False(P.GetComponentInChildren<Collider>().enabled);
		P.doRagdoll();
		Assert.False(P.myAnimator.enabled);
		Assert.False(P.myRigidBody.isKinematic);
		Assert.True(P.myRigidBody.useGravity);
		P.unRagdoll();
		Assert.True(P.myAnimator.enabled);
		Assert.True(P.myRigidBody.isKinematic);
		// It is seated again before cleanup to check that cleanup turns the collider back on,
		// which sitting had turned off.
		P.sit();
		P.cleanup();
		Assert.False(P.gameObject.activeSelf);
		Assert.True(P.gameObject.GetComponentInChildren<Collider>(true).enabled);

		// No skins: the model keeps its own material.
		GameObject Plain = Make("Plain", Vector3.zero, typeof(SkinnedMeshRenderer), typeof(Animator), typeof(Pedestrian));
		Pedestrian Q = Plain.GetComponent<Pedestrian>();
		Q.availableSkins = new List<Material>();
		Q.availableHair = new List<Material>();
		Material Own = new Material(Shader.Find("Standard")) { name = "own" };
		Plain.GetComponent<SkinnedMeshRenderer>().sharedMaterial = Own;
		Plain.SetActive(true);
		Q.RandomiseVisuals();
		Assert.Same(Own, Plain.GetComponent<SkinnedMeshRenderer>().sharedMaterial);
		// With empty skin and hair lists, the pedestrian must keep its material and log no
		// exception.
		Assert.DoesNotContain(Log, L => L.Contains("Exception"));
	}

	[Fact]
	public void VoiceLinesFollowTypeAndGenderWithoutRepeatingTheLast()
	{
		PedSounds Voices = PedSounds.Instance;
		Transform Speaker = new GameObject("Speaker").transform;
		Speaker.position = new Vector3(5, 0, 7);
		// A fixed seed makes the sequence of random voice choices the same on every run.
		UnityEngine.Random.InitState(7);
		AudioClip Last = null;
		for (int i = 0; i < 20; i++)
		{
			// The gender alternates in pairs: female, female, male, male. Each pair of same-gender
			// calls checks that the clip just played is not picked again.
			bool Female = i % 4 < 2;
			Voices.PlayClip(Speaker, SOUNDTYPE.GREET, Female);
			Assert.Contains(Voices.lastSourcePlayed, Female ? Voices.clips_female_greet : Voices.clips_male_greet);
			Assert.NotSame(Last, Voices.lastSourcePlayed);
			Last = Voices.lastSourcePlayed;
		}
		Assert.Equal(Speaker.position, Voices.transform.position);
		// The shared source is moved to the speaker and plays the last chosen clip.
		Assert.Same(Last, Voices.mySource.clip);
		Assert.True(Voices.mySource.isPlaying);

		// A single line may repeat.
		Voices.PlayClip(Speaker, SOUNDTYPE.FAIL, true);
		// With one clip in the set, the no-repeat rule cannot apply, so index 0 is returned again.
		Assert.Same(Voices.clips_female_fail[0], Voices.GetSource(SOUNDTYPE.FAIL, true));

		// Nothing to say: nothing plays.
		Last = Voices.lastSourcePlayed;
		// Three cases are checked: a missing array, an empty array, and an array whose only entry
		// is null. None of them may change the last clip played.
		foreach (AudioClip[] None in new[] { null, new AudioClip[0], new AudioClip[] { null } })
		{
			Voices.clips_male_police = None;
			Voices.PlayClip(Speaker, SOUNDTYPE.POLICE, false);
			Assert.Same(Last, Voices.lastSourcePlayed);
		}
	}

	[Fact]
	public void WaypointsRegisterAndTheNearestIsFoundByLaneAndIndex()
	{
		// The test-level flag is static, so the finally block clears it even when an assertion
		// fails and leaves it set.
		try
		{
			WaypointManager.forceTestLevels = true;
			WaypointManager.clearWaypoints();
			Waypoint A = Point(new Vector3(10, 0, 0), 1, Waypoint.WaypointLocation.loc_right);
			Waypoint B = Point(new Vector3(0, 3, 0), 1, Waypoint.WaypointLocation.loc_left);
			Waypoint C = Point(new Vector3(0, 0, -50), 2, Waypoint.WaypointLocation.loc_right);
			Frames(1);
			// Only point indices are counted here, not the number of points, so the highest index
			// registered is 2.
			Assert.Equal(2, WaypointManager.highestWaypointIndex);

			// Height counts four times: A (10 away) is nearer than B (3 up).
			Assert.Same(A, WaypointManager.getClosestWaypoint(Vector3.zero));
			Assert.Same(B, WaypointManager.getClosestWaypoint(Vector3.zero, -1, 0f, Waypoint.WaypointLocation.loc_left));
			Assert.Same(C, WaypointManager.getClosestWaypoint(Vector3.zero, 2));
			// No point has both index 2 and the left lane, so the lookup returns null instead of a
			// nearer point that fails the filters.
			Assert.Null(WaypointManager.getClosestWaypoint(Vector3.zero, 2, 0f, Waypoint.WaypointLocation.loc_left));

			WaypointManager.RegisterWaypoint(A);
			Assert.Contains(Log, L => L.StartsWith("Error: WaypointManager.RegisterWaypoint(): Attempt to register duplicate"));
			Log.Clear();
			WaypointManager.debug();
			Assert.Contains(" Num Waypoints : 3", Log);

			A.m_isClaimed = C.m_isClaimed = true;
			WaypointManager.unClaimWaypoints();
			Assert.False(A.m_isClaimed || C.m_isClaimed);

			// Outside test levels a clear keeps the points.
			WaypointManager.forceTestLevels = false;
			WaypointManager.clearWaypoints();
			// With test levels off, the clear resets only the highest index to -1. The registered
			// points are still found.
			Assert.Equal(-1, WaypointManager.highestWaypointIndex);
			Assert.Same(A, WaypointManager.getClosestWaypoint(Vector3.zero));
			// A kept point that was destroyed is no longer found.
			UnityEngine.Object.Destroy(A.gameObject);
			Frames(1);
			// Once A is destroyed, the lookup skips it and falls back to B, the next nearest.
			Assert.Same(B, WaypointManager.getClosestWaypoint(Vector3.zero));
			WaypointManager.forceTestLevels = true;
			WaypointManager.clearWaypoints();
			Assert.Null(WaypointManager.getClosestWaypoint(Vector3.zero));
		}
		finally
		{
			WaypointManager.forceTestLevels = false;
		}
	}

	static Waypoint Point(Vector3 At, int Index, Waypoint.WaypointLocation Location)
	{
		GameObject O = Make("Point", At, typeof(Waypoint));
		Waypoint W = O.GetComponent<Waypoint>();
		// The index and lane are set before activation, so the point registers with these values
		// rather than its defaults.
		W.m_Index = Index;
		W.m_Location = Location;
		O.SetActive(true);
		return W;
	}

	// The scene's effects: road and fountain scroll, the window fades and the light faces the car, rain and glow follow, the showroom turns, fireworks every 2 s, the message tweens in.
	[Fact]
	public void EffectsFollowTimeAndTheVehicle()
	{
		Transform Car = Game.Vehicles.GetActiveVehicle().Container.transform;
		GameObject Window = GameObject.Find("ShopWindow"), Light = GameObject.Find("StreetLightGlow"), Boom = GameObject.Find("Explosion");
		TextureAnimatorCascade Cascade = GameObject.Find("Fountain").GetComponent<TextureAnimatorCascade>();
		Cascade.Speed = new Vector2(0, 18f);
		Cascade.frameSkip = 3;
		Window.transform.position = Car.position + new Vector3(30, 50, 0);
		Light.transform.position = Car.position - new Vector3(10, 0, 0);
		Boom.GetComponent<ParticleSystem>().Stop();
		Frames(1);

		Assert.Equal(0.5f, Window.GetComponent<TextureFader>().fadeMaterial.color.a, 3);
		Assert.Equal(270f, Light.transform.eulerAngles.y, 1);
		Transform Rain = GameObject.Find("Rain").transform;
		// The rain is placed 10 units above the camera and one unit to its right.
		Assert.True((Rain.position - (Cam.position + Vector3.up * 10f + Cam.right)).magnitude < 0.001f);
		Assert.Equal(Car.position, GameObject.Find("TaxiGlow").transform.position);
		Light.transform.position = Car.position - new Vector3(0, 0, 10);
		// The cascade moves on every third frame only (the scene's first frame was the first).
		Material Own = Cascade.GetComponent<Renderer>().material;
		Assert.Equal(0f, Own.mainTextureOffset.y);
		Frames(1);
		// One frame later the cascade has made a step of 0.3. Six more frames give two more steps,
		// reaching 0.9.
		Assert.Equal(0.3f, Own.mainTextureOffset.y, 4);
		Assert.Equal(180f, Light.transform.eulerAngles.y, 1);
		Frames(6);
		Assert.Equal(0.9f, Own.mainTextureOffset.y, 4);
		// Past 1 it wraps to 0.
		Frames(3);
		// The next step would reach 1.2, but the offset is exactly 0, not 0.2, so it resets rather
		// than keeping the remainder.
		Assert.Equal(0f, Own.mainTextureOffset.y);

		Material Road = GameObject.Find("Road").GetComponent<TextureScrollerRoads>().targMaterial;
		Transform Showroom = GameObject.Find("MenuTaxiModel").transform;
		float RoadBefore = Road.mainTextureOffset.y, TurnBefore = Showroom.localEulerAngles.y;
		GameObject Message = Game.Label("MessageText").gameObject;
		Message.transform.parent.gameObject.SetActive(true);
		Assert.Equal(0f, Message.GetComponent<TweenColor>().tweenFactor);
		Seconds(0.8f);
		Assert.False(Boom.GetComponent<ParticleSystem>().isPlaying);
		// Over 0.8 s the road has scrolled 8 units and the showroom has turned 9.6 degrees, so
		// rates of 10 per second and 12 degrees per second are expected.
		Assert.Equal(8f, Road.mainTextureOffset.y - RoadBefore, 1);
		Assert.Equal(9.6f, Showroom.localEulerAngles.y - TurnBefore, 1);
		Assert.Equal(1f, Message.GetComponent<TweenColor>().tweenFactor);
		Message.SetActive(false);
		Message.SetActive(true);
		// Deactivating and reactivating the message restarts its tween from 0.
		Assert.Equal(0f, Message.GetComponent<TweenColor>().tweenFactor);
		Assert.True(Message.GetComponent<TweenColor>().enabled);

		Seconds(1.05f);
		Assert.True(Boom.GetComponent<ParticleSystem>().isPlaying);
		Boom.GetComponent<ParticleSystem>().Stop();
		// Stopped early, the effect still replays close to 2 s after the previous start (0.8 +
		// 1.05 s), not 2 s after the stop.
		Seconds(1.9f);
		Assert.False(Boom.GetComponent<ParticleSystem>().isPlaying);
		Seconds(0.15f);
		Assert.True(Boom.GetComponent<ParticleSystem>().isPlaying);
	}

	[Theory]
	[InlineData(true, 1f)]
	[InlineData(false, 2.6f)]
	public void ScreenFadesInAndOut(bool Quick, float Time)
	{
		SuperFuntimeFadeScript Fade = SuperFuntimeFadeScript.Instance;
		UISprite Sprite = Fade.targetSprite;
		Fade.startFadeIn(Quick);
		Assert.True(Sprite.gameObject.activeSelf);
		Seconds(Time / 2);
		// Half the duration gives an alpha of about 0.5, so the fade is expected to be linear. The
		// extra 0.05 s covers rounding to frames.
		Assert.Equal(0.5f, Sprite.alpha, 1);
		Seconds(Time / 2 + 0.05f);
		Assert.Equal(SuperFuntimeFadeScript.STATE_FADED, Fade.state);
		Assert.Equal(1f, Sprite.alpha);
		Fade.startFadeOut();
		Seconds(Time / 2);
		Assert.Equal(0.5f, Sprite.alpha, 1);
		Seconds(Time / 2 + 0.05f);
		// At the end of a fade-out the sprite is deactivated, not just left transparent.
		Assert.False(Sprite.gameObject.activeSelf);
	}

	// Choosing map 1 moves the vehicle's spawn and the traffic to it; the city button brings them back.
	[Fact]
	public void MapSelectMovesMapAndTrafficAndLinksAreLogged()
	{
		GameObject Map0 = Game.Game.MapObjects[0], Map1 = Game.Game.MapObjects[1];
		Click("MapCountry");
		Assert.False(Map0.activeSelf);
		Assert.True(Map1.activeSelf);
		EnterGame();
		// The country map gets between 1 and 40 traffic cars near x = 2000, where the vehicle now
		// spawns. The city map gets 120 cars near the origin.
		Assert.InRange(Game.Traffic.TotalAIVehicles, 1, 40);
		Assert.InRange(GameObject.Find("TrafficCar(Clone)").transform.position.x, 1890f, 2110f);
		Assert.Equal(2000f, Game.Vehicles.GetActiveVehicle().Container.transform.position.x, 1);

		Click("Pause");
		Click("QuitToMenu");
		Click("MapCity");
		Assert.True(Map0.activeSelf);
		Assert.False(Map1.activeSelf);
		EnterGame();
		Assert.Equal(120, Game.Traffic.TotalAIVehicles);
		Assert.InRange(GameObject.Find("TrafficCar(Clone)").transform.position.x, -160f, 160f);
		Assert.Equal(0f, Game.Vehicles.GetActiveVehicle().Container.transform.position.x, 1);

		Click("MoreGames");
		Click("Rate");
		// Opening a link is checked only through the log line it writes.
		Assert.Contains("OpenURL: " + Game.Game.MoreGamesURL, Log);
		Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=" + Application.identifier, Log);
	}
}
