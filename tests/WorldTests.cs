using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Jobs 15, 16, 17, 19 and 21: world grid, fences and props, pedestrians, waypoints, effects, map select.</summary>
public class WorldTests : GameTest
{
	Transform Cam { get { return Game.Cameras.MainCamera.transform; } }

	// The camera placed by hand (its manager off), then frames run.
	void Look(Vector3 From, float Yaw, float Time = 0f)
	{
		Game.Cameras.enabled = false;
		Cam.position = From;
		Cam.rotation = Quaternion.Euler(0, Yaw, 0);
		if (Time > 0) Seconds(Time); else Frames(1);
	}

	static GameObject Make(string Name, Vector3 At, params Type[] Components)
	{
		GameObject O = new GameObject(Name);
		O.SetActive(false);
		O.transform.position = At;
		foreach (Type T in Components) O.AddComponent(T);
		return O;
	}

	static GameObject Block(Vector3 At, string Tag, Vector3 Velocity)
	{
		GameObject O = Make("Block", At, typeof(BoxCollider), typeof(Rigidbody));
		O.tag = Tag;
		O.GetComponent<Rigidbody>().useGravity = false;
		O.SetActive(true);
		O.GetComponent<Rigidbody>().velocity = Velocity;
		return O;
	}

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
		Assert.Equal(new[] { 250, 251, 252, 274, 275, 276, 298, 299, 300 }, Active);
		Assert.True(Building.enabled);

		// Left behind: off 2.28 s later; back in view: on at once.
		Look(new Vector3(1000, 10, 1000), 0f, 2.2f);
		Assert.True(Building.enabled);
		Seconds(0.1f);
		Assert.False(Building.enabled);
		Look(new Vector3(0, 10, 0), 0f);
		Assert.True(Building.enabled);
	}

	[Fact]
	public void FenceFallsWhenHitHardAndIsRestoredWhenItsCellTurnsOff()
	{
		FenceCollider Fence = GameObject.Find("Fence").GetComponent<FenceCollider>();
		Vector3 Home = Fence.transform.position;
		Look(new Vector3(0, 10, 0), 0f);
		Assert.False(Fence.GetComponent<BoxCollider>().isTrigger);

		GameObject Slow = Block(Home + new Vector3(0, 0.9f, -0.5f), "Untagged", new Vector3(0, 0, 5));
		Frames(2);
		Assert.False(Fence.isFalling);
		UnityEngine.Object.Destroy(Slow);
		Frames(2);
		Block(Home + new Vector3(0, 0.9f, -0.5f), "Untagged", new Vector3(0, 0, 10));
		Frames(2);
		Assert.True(Fence.isFalling);
		Rigidbody Body = Fence.GetComponent<Rigidbody>();
		Assert.False(Body.isKinematic);
		Assert.True(Body.useGravity);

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

		Look(new Vector3(12, 2, 20), 180f);
		Assert.True(Body.isKinematic);
		Assert.False(Crate.GetComponent<Collider>().enabled);
		Look(new Vector3(12, 2, 20), 0f);
		Assert.False(Body.isKinematic);
		Assert.True(Crate.GetComponent<Collider>().enabled);

		UnityEngine.Object.Destroy(Block(Crate.transform.position + new Vector3(0, 0, -0.9f), "Untagged", Vector3.zero));
		Frames(2);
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
		Assert.All(Distances.Where((D, i) => i != Traffic), D => Assert.Equal(0f, D));
	}

	[Fact]
	public void PassengerGetsANameLooksAnimationsAndRagdoll()
	{
		FireMissionManager M = Game.Missions;
		for (int i = 0; i < 40; i++)
		{
			bool Female = i < 20;
			PedGenerator.Instance.pedestrians[0].isFemale = Female;
			M.RandomizePedestrian();
			Assert.Matches(Female ? "^(Mrs|Miss|Ms|Dr) [A-Z][a-z]+$" : "^(Mr|Dr) [A-Z][a-z]+$", M.pedName);
			Material[] Looks = M.basePedestrian.myRenderer.materials;
			Assert.Contains(Looks[0].name, new[] { "skin_light", "skin_dark" });
			Assert.Contains(Looks[1].name, new[] { "hair_brown", "hair_blond" });
		}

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
		P.cleanup();
		Assert.False(P.gameObject.activeSelf);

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
		Assert.DoesNotContain(Log, L => L.Contains("Exception"));
	}

	[Fact]
	public void VoiceLinesFollowTypeAndGenderWithoutRepeatingTheLast()
	{
		PedSounds Voices = PedSounds.Instance;
		Transform Speaker = new GameObject("Speaker").transform;
		Speaker.position = new Vector3(5, 0, 7);
		UnityEngine.Random.InitState(7);
		AudioClip Last = null;
		for (int i = 0; i < 20; i++)
		{
			bool Female = i % 4 < 2;
			Voices.PlayClip(Speaker, SOUNDTYPE.GREET, Female);
			Assert.Contains(Voices.lastSourcePlayed, Female ? Voices.clips_female_greet : Voices.clips_male_greet);
			Assert.NotSame(Last, Voices.lastSourcePlayed);
			Last = Voices.lastSourcePlayed;
		}
		Assert.Equal(Speaker.position, Voices.transform.position);
		Assert.Same(Last, Voices.mySource.clip);
		Assert.True(Voices.mySource.isPlaying);

		// A single line may repeat.
		Voices.PlayClip(Speaker, SOUNDTYPE.FAIL, true);
		Assert.Same(Voices.clips_female_fail[0], Voices.GetSource(SOUNDTYPE.FAIL, true));

		// Nothing to say: nothing plays.
		Last = Voices.lastSourcePlayed;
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
		try
		{
			WaypointManager.forceTestLevels = true;
			WaypointManager.clearWaypoints();
			Waypoint A = Point(new Vector3(10, 0, 0), 1, Waypoint.WaypointLocation.loc_right);
			Waypoint B = Point(new Vector3(0, 3, 0), 1, Waypoint.WaypointLocation.loc_left);
			Waypoint C = Point(new Vector3(0, 0, -50), 2, Waypoint.WaypointLocation.loc_right);
			Frames(1);
			Assert.Equal(2, WaypointManager.highestWaypointIndex);

			// Height counts four times: A (10 away) is nearer than B (3 up).
			Assert.Same(A, WaypointManager.getClosestWaypoint(Vector3.zero));
			Assert.Same(B, WaypointManager.getClosestWaypoint(Vector3.zero, -1, 0f, Waypoint.WaypointLocation.loc_left));
			Assert.Same(C, WaypointManager.getClosestWaypoint(Vector3.zero, 2));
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
			Assert.Equal(-1, WaypointManager.highestWaypointIndex);
			Assert.Same(A, WaypointManager.getClosestWaypoint(Vector3.zero));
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
		W.m_Index = Index;
		W.m_Location = Location;
		O.SetActive(true);
		return W;
	}

	[Fact]
	public void EffectsFollowTimeAndTheVehicle()
	{
		Vector3 Car = Game.Vehicles.GetActiveVehicle().Container.transform.position;
		Material Road = new Material(Shader.Find("Standard")), Glass = new Material(Shader.Find("Standard")), Falls = new Material(Shader.Find("Standard"));
		GameObject Scroll = Make("Scroll", Vector3.zero, typeof(TextureScrollerRoads));
		Scroll.GetComponent<TextureScrollerRoads>().targMaterial = Road;
		Scroll.GetComponent<TextureScrollerRoads>().yCoeff = 0.5f;
		GameObject Cascade = Make("Cascade", Vector3.zero, typeof(MeshRenderer), typeof(TextureAnimatorCascade));
		Cascade.GetComponent<MeshRenderer>().sharedMaterial = Falls;
		Cascade.GetComponent<TextureAnimatorCascade>().Speed = new Vector2(18f, 0);
		Cascade.GetComponent<TextureAnimatorCascade>().frameSkip = 3;
		GameObject Fader = Make("Fader", Car + new Vector3(30, 50, 0), typeof(TextureFader));
		Fader.GetComponent<TextureFader>().fadeMaterial = Glass;
		GameObject SignX = Make("SignX", Car - new Vector3(10, 0, 0), typeof(BillboardToPlayer));
		GameObject SignZ = Make("SignZ", Car - new Vector3(0, 0, 10), typeof(BillboardToPlayer));
		GameObject Target = Make("Target", new Vector3(1, 2, 3));
		Target.transform.rotation = Quaternion.Euler(0, 90, 0);
		GameObject Follower = Make("Follower", Vector3.zero, typeof(FollowTransform));
		Follower.GetComponent<FollowTransform>().FollowObject = Target.transform;
		Follower.GetComponent<FollowTransform>().Offset = Vector3.up;
		GameObject Spinner = Make("Spinner", Vector3.zero, typeof(TestRotate));
		GameObject Boom = Make("Explosion", Vector3.zero, typeof(ParticleSystem));
		GameObject Timer = Make("ExplosionTimer", Vector3.zero, typeof(ResetExplosion));
		GameObject Tween = Make("Tween", Vector3.zero, typeof(UISprite), typeof(TweenColor), typeof(TweenOnEnable));
		foreach (GameObject O in new[] { Scroll, Cascade, Fader, SignX, SignZ, Target, Follower, Spinner, Boom, Timer, Tween })
			O.SetActive(true);
		Boom.GetComponent<ParticleSystem>().Stop();
		Frames(1);

		Assert.Equal(0.5f, Glass.color.a, 3);
		Assert.Equal(270f, SignX.transform.eulerAngles.y, 1);
		Assert.Equal(180f, SignZ.transform.eulerAngles.y, 1);
		Assert.True((Follower.transform.position - new Vector3(1, 3, 2)).magnitude < 0.001f);
		// The cascade moves on every third frame only (frame 1 was the first).
		Material Own = Cascade.GetComponent<Renderer>().material;
		Frames(1);
		Assert.Equal(0f, Own.mainTextureOffset.y);
		Frames(1);
		Assert.Equal(0.3f, Own.mainTextureOffset.y, 4);
		Frames(6);
		Assert.Equal(0.9f, Own.mainTextureOffset.y, 4);
		// Past 1 it wraps to 0.
		Frames(3);
		Assert.Equal(0f, Own.mainTextureOffset.y);

		Seconds(0.8f);
		Assert.False(Boom.GetComponent<ParticleSystem>().isPlaying);
		Assert.Equal(0.5f, Road.mainTextureOffset.y, 1);
		Assert.Equal(12f, Spinner.transform.localEulerAngles.y, 1);
		Assert.InRange(Tween.GetComponent<TweenColor>().tweenFactor, 0.9f, 1f);
		Tween.SetActive(false);
		Tween.SetActive(true);
		Assert.Equal(0f, Tween.GetComponent<TweenColor>().tweenFactor);
		Assert.True(Tween.GetComponent<TweenColor>().enabled);

		Seconds(1.05f);
		Assert.True(Boom.GetComponent<ParticleSystem>().isPlaying);
		Boom.GetComponent<ParticleSystem>().Stop();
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
		Assert.Equal(0.5f, Sprite.alpha, 1);
		Seconds(Time / 2 + 0.05f);
		Assert.Equal(SuperFuntimeFadeScript.STATE_FADED, Fade.state);
		Assert.Equal(1f, Sprite.alpha);
		Fade.startFadeOut();
		Seconds(Time / 2);
		Assert.Equal(0.5f, Sprite.alpha, 1);
		Seconds(Time / 2 + 0.05f);
		Assert.False(Sprite.gameObject.activeSelf);
	}

	[Fact]
	public void MapSelectMovesMapAndTrafficAndLinksAreLogged()
	{
		// A second map with its spawn and one traffic lane (waypoints of map 1).
		GameObject Map1 = new GameObject("Map1");
		Map1.transform.SetParent(Game.Root.transform, false);
		Game.Game.MapObjects.Add(Map1);
		Transform Spawn = new GameObject("Spawn1").transform;
		Spawn.SetParent(Map1.transform, false);
		Spawn.position = new Vector3(500, 0, 0);
		Game.Game.SpawnPositions.Add(Spawn);
		Transform Lane = new GameObject("Lane1").transform;
		Lane.SetParent(Map1.transform, false);
		for (int i = 0; i < 10; i++)
		{
			Waypoint W = new GameObject("Waypoint").AddComponent<Waypoint>();
			W.m_Index = 1;
			W.transform.SetParent(Lane, false);
			W.transform.position = new Vector3(520, 0, 20 * i);
		}
		Game.Traffic.Lanes.Add(Lane);
		Map1.SetActive(false);

		Game.Game.SetMap(1);
		Assert.False(Game.Game.MapObjects[0].activeSelf);
		Assert.True(Map1.activeSelf);
		Assert.Equal(1, Game.Traffic.ActiveMap);
		EnterGame();
		Assert.InRange(Game.Traffic.TotalAIVehicles, 1, 10);
		Assert.Equal(520f, GameObject.Find("TrafficCar(Clone)").transform.position.x, 1);
		Assert.Equal(500f, Game.Vehicles.GetActiveVehicle().Container.transform.position.x, 1);

		Click("Pause");
		Click("QuitToMenu");
		Click("MapCity");
		Assert.True(Game.Game.MapObjects[0].activeSelf);
		Assert.False(Map1.activeSelf);
		Assert.Equal(0, Game.Traffic.ActiveMap);

		Click("MoreGames");
		Click("Rate");
		Assert.Contains("OpenURL: " + Game.Game.MoreGamesURL, Log);
		Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=" + Application.identifier, Log);
	}
}
