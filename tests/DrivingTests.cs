using UnityEngine;
using Xunit;

// Driving, walking with the hose and the camera, and the rules they rest on.
public class DrivingTests : GameTest
{
	VehicleData Car { get { return Game.Vehicles.GetActiveVehicle(); } }
	Vector3 CarPos { get { return Car.Container.transform.position; } }
	Transform Cam { get { return Game.Cameras.transform; } }
	string Message { get { return Game.Label("MessageText").text; } }

	static void Near(Vector3 Expected, Vector3 Actual, float Tolerance = 0.05f)
	{
		Assert.True(Vector3.Distance(Expected, Actual) < Tolerance, "expected " + Expected + ", got " + Actual);
	}

	// W drives; speed and miles (total, session, vehicle) grow and are saved; the camera follows.
	[Fact]
	public void KeysDriveMilesAreSavedAndTheCameraFollows()
	{
		EnterGame();
		Vector3 Start = CarPos;
		Input.SetKey(KeyCode.W, true);
		Seconds(4f);
		Assert.True(Game.Vehicles.GetSpeed() > 30f, "km/h " + Game.Vehicles.GetSpeed());
		Assert.True(Vector3.Distance(Cam.position, CarPos) < 20f, "camera left behind at " + Cam.position);
		Click("Pause");
		float Metres = Vector3.Distance(Start, CarPos), Miles = Game.Vehicles.TotalDriveDistance;
		Assert.InRange(Miles * 1609.344f, Metres * 0.95f, Metres * 1.05f);
		Assert.Equal(Miles, Game.Vehicles.TotalDriveDistanceSession);
		Assert.Equal(Miles, Car.Mileage);

		Restart();
		Assert.Equal(Miles, Game.Vehicles.TotalDriveDistance, 4);
		Assert.Equal(Miles, Game.Vehicles.Vehicles[0].Mileage, 4);
		Assert.Equal(0f, Game.Vehicles.TotalDriveDistanceSession);
	}

	// The on-screen gas pedal drives; in tilt mode tilting the device steers.
	[Fact]
	public void OnScreenPedalDrivesAndTiltSteers()
	{
		EnterGame();
		GameObject Gas = Game.Button("Gas");
		Assert.True(Gas.activeInHierarchy);
		Gas.SendMessage("OnPress", true);
		Seconds(1f);
		Gas.SendMessage("OnPress", false);
		Assert.True(Game.Vehicles.GetSpeed() > 10f, "km/h " + Game.Vehicles.GetSpeed());

		Click("Pause");
		Click("SettingsTilt");
		Click("Resume");
		Assert.True(Game.Button("TiltGas").activeInHierarchy);
		Assert.False(Gas.activeInHierarchy);
		Input.acceleration = new Vector3(0.25f, 0f, -1f);
		Seconds(1f);
		Assert.InRange(Mathf.DeltaAngle(0f, Car.Container.transform.eulerAngles.y), 5f, 90f);
	}

	// No driving input while ControllerStopTimer holds the controller.
	[Fact]
	public void StopTimerHoldsTheDrivingInput()
	{
		EnterGame();
		ControllerStopTimer.SetStopTime(1f);
		Input.SetKey(KeyCode.W, true);
		Seconds(0.8f);
		Assert.True(ControllerStopTimer.DoStopController);
		Assert.Equal(0f, Game.Vehicles.GetSpeed(), 2);
		Seconds(0.5f);
		Assert.True(Game.Vehicles.GetSpeed() > 1f);
	}

	// Crossing an edge moves the car by the map width, the trailer and camera with it; a car with no trailer wraps alone.
	[Theory]
	[InlineData(2250f, 0f, -4496f, 0f, true)]
	[InlineData(-2250f, 0f, 4496f, 0f, true)]
	[InlineData(100f, 2250f, 0f, -4496f, true)]
	[InlineData(2250f, -2250f, -4496f, 4496f, true)]
	[InlineData(2250f, 0f, -4496f, 0f, false)]
	public void CrossingTheMapEdgeWrapsVehicleTrailerAndCamera(float X, float Z, float Dx, float Dz, bool Trailer)
	{
		EnterGame();
		if (!Trailer)
		{
			Car.TrailerControl = null;
			Car.TrailerContainer.SetActive(false);
		}
		Vector3 Offset = new Vector3(X, 0f, Z), Shift = new Vector3(Dx, 0f, Dz);
		Car.Container.transform.position += Offset;
		Car.TrailerContainer.transform.position += Offset;
		Cam.position += Offset;
		Vector3 CarBefore = CarPos, TrailerBefore = Car.TrailerContainer.transform.position;
		Frames(1);
		Near(CarBefore + Shift, CarPos);
		if (Trailer) Near(TrailerBefore + Shift, Car.TrailerContainer.transform.position);
		Assert.True(Vector3.Distance(Cam.position, CarPos) < 50f, "camera left at " + Cam.position);
	}

	// No wrap on another map or with MapSize 0.
	[Theory]
	[InlineData(1, 4496f)]
	[InlineData(0, 0f)]
	public void NoWrapOffMapZeroOrWithoutMapSize(int Map, float MapSize)
	{
		Game.Game.ActiveMapID = Map;
		Car.CarScript.MapSize = MapSize;
		Car.Container.transform.position = new Vector3(2250f, 0f, 0f);
		Frames(1);
		Near(new Vector3(2250f, 0f, 0f), CarPos);
	}

	// Out at the driver door, walk on the ground, look, hose on and off, back in.
	[Fact]
	public void GetOutWalkLookSprayAndGetBackIn()
	{
		EnterGame();
		Click("GetOut");
		Transform P = Game.Player.transform;
		Assert.False(Game.Game.IsInVehicleMode);
		Assert.True(Game.Button("HoseButton").activeInHierarchy);
		Assert.False(Game.Button("GetOut").activeInHierarchy);
		Assert.Equal(CameraManager.CameraMode.IngameWalking, Game.Cameras.CurrentCameraMode);
		Near(Car.ExitTransform.position, P.position);

		Game.Button("WalkForward").SendMessage("OnPress", true);
		Seconds(1f);
		Game.Button("WalkForward").SendMessage("OnPress", false);
		Assert.True(P.position.z > Car.ExitTransform.position.z + 2f, "walked to " + P.position);
		Assert.Equal(1.5f, P.position.y, 1);
		Near(P.position, Cam.position, 0.5f);

		float Yaw = P.eulerAngles.y;
		Game.Button("DragArea").SendMessage("OnDrag", new Vector2(60f, 0f));
		Frames(5);
		Assert.True(Mathf.Abs(Mathf.DeltaAngle(Yaw, P.eulerAngles.y)) > 2f);

		Click("HoseButton");
		Frames(5);
		Assert.True(Game.Player.WaterHoseSound.isPlaying);
		Assert.Equal(60f, Game.Player.WaterSystem.emission.rateOverTime.constant);
		Click("HoseButton");
		Seconds(2.2f);
		Assert.False(Game.Player.WaterHoseSound.isPlaying);
		Assert.Equal(0f, Game.Player.WaterSystem.emission.rateOverTime.constant);

		Click("GetIn");
		Assert.True(Game.Game.IsInVehicleMode);
		Assert.False(P.gameObject.activeSelf);
		Assert.True(Game.Button("GetOut").activeInHierarchy);
		Assert.Equal(CameraManager.CameraMode.IngameDriving, Game.Cameras.CurrentCameraMode);
	}

	// An obstacle within 1 m of the driver door keeps the player in ("door blocked").
	[Fact]
	public void BlockedDriverDoorKeepsThePlayerIn()
	{
		EnterGame();
		GameObject Wall = new GameObject("Wall");
		Wall.AddComponent<BoxCollider>().size = new Vector3(0.5f, 3f, 3f);
		Wall.transform.position = Car.ExitTransform.position + new Vector3(-0.8f, 0f, 0f);
		Click("GetOut");
		Assert.True(Game.Game.IsInVehicleMode);
		Assert.False(Game.Player.gameObject.activeSelf);
		Assert.StartsWith("Driver door blocked!", Message);
	}

	// A step that takes the player beyond the hose length is refused; a step back is allowed.
	[Fact]
	public void HoseLengthStopsWalkingAway()
	{
		EnterGame();
		Click("GetOut");
		Transform P = Game.Player.transform;
		Input.SetKey(KeyCode.W, true);
		Seconds(5f);
		Input.SetKey(KeyCode.W, false);
		Assert.InRange(Vector3.Distance(P.position, CarPos), 19f, 20.5f);
		Assert.StartsWith("Hose at max length!", Message);
		float Z = P.position.z;
		Input.SetKey(KeyCode.S, true);
		Seconds(0.5f);
		Assert.True(P.position.z < Z - 1f);
	}

	// Looking turns toward a pitch clamped at straight down (90) or up (270).
	[Theory]
	[InlineData(10f, 90f, 90f)]
	[InlineData(300f, -90f, 270f)]
	public void LookingPitchIsClamped(float Pitch, float Delta, float Clamped)
	{
		Transform P = Game.Player.transform;
		P.eulerAngles = new Vector3(Pitch, 0f, 0f);
		Game.Player.RotatePlayer(new Vector2(0f, Delta));
		Assert.Equal(Mathf.Lerp(Pitch, Clamped, 13f * Time.deltaTime), P.eulerAngles.x, 1);
	}

	// The camera button walks through five named angles and wraps; C does the same once per press; saved.
	[Fact]
	public void NextCameraCyclesFiveNamedAnglesAndIsSaved()
	{
		EnterGame();
		string[] Names = { "1st Person Camera", "Side View Camera", "Far View Camera", "Cinematic Chase Camera", "Full View Camera" };
		foreach (string Name in Names)
		{
			Click("NextCamera");
			Assert.Equal(Name, Message);
			Assert.Equal(Name.StartsWith("1st") ? 0.01f : 0.1f, Game.Cameras.MainCamera.nearClipPlane);
		}
		Assert.Equal(0, Game.Cameras.CameraAngle);
		Input.SetKey(KeyCode.C, true);
		Frames(10);
		Input.SetKey(KeyCode.C, false);
		Assert.Equal(1, Game.Cameras.CameraAngle);
		Restart();
		Assert.Equal(1, Game.Cameras.CameraAngle);
	}

	// Only the part of the field of view above 60 is halved in half mode.
	[Theory]
	[InlineData(80f, 70f)]
	[InlineData(40f, 50f)]
	public void HalfFieldOfViewHalvesThePartAboveSixty(float Full, float Half)
	{
		Game.Cameras.SetCameraFOV(Full);
		Game.Cameras.UpdateFOV(true);
		Assert.Equal(Half, Game.Cameras.MainCamera.fieldOfView);
	}

	// The camera's smoothing weighs the newest positions most, over the last 40.
	[Fact]
	public void AveragePositionWeighsNewestMostOverTheLastForty()
	{
		Game.Cameras.positions.Clear();
		Game.Cameras.positions.AddRange(new[] { new Vector3(6f, 0f, 0f), new Vector3(0f, 6f, 0f), new Vector3(0f, 0f, 6f) });
		Near(new Vector3(1f, 2f, 3f), Game.Cameras.averagePosition, 0.001f);
		for (int i = 0; i < 40; i++) Game.Cameras.positions.Add(Vector3.one);
		Near(Vector3.one, Game.Cameras.averagePosition, 0.001f);
		Assert.Equal(40, Game.Cameras.positions.Count);
	}

	// The chase camera swings round behind the car after a turn.
	[Fact]
	public void ChaseCameraEndsBehindTheCarAfterATurn()
	{
		EnterGame();
		Input.SetKey(KeyCode.W, true);
		Input.SetKey(KeyCode.D, true);
		Seconds(1.5f);
		Input.SetKey(KeyCode.D, false);
		Seconds(5f);
		Vector3 Heading = Car.Container.transform.forward, Look = CarPos - Cam.position;
		Heading.y = Look.y = 0f;
		Assert.True(Vector3.Dot(Heading.normalized, Look.normalized) > 0.97f, "car heads " + Heading + ", camera looks " + Look);
	}

	// A sideways drag orbits the driving camera around the car.
	[Fact]
	public void SidewaysDragOrbitsTheDrivingCamera()
	{
		EnterGame();
		Seconds(1f);
		float Before = Bearing();
		Game.Button("DragArea").SendMessage("OnDrag", new Vector2(-200f, 0f));
		Seconds(0.5f);
		Assert.True(Mathf.Abs(Mathf.DeltaAngle(Before, Bearing())) > 10f, "bearing " + Before + " -> " + Bearing());
	}

	float Bearing()
	{
		Vector3 D = Cam.position - CarPos;
		return Mathf.Atan2(D.x, D.z) * Mathf.Rad2Deg;
	}

	// Drag up/down sets the height, scroll and pinch zoom (clamped), double-click resets; the timer keeps them.
	[Fact]
	public void DragPinchAndScrollMoveTheCameraAndDoubleClickResets()
	{
		EnterGame();
		GameObject Area = Game.Button("DragArea");
		Area.SendMessage("OnDrag", new Vector2(0f, -90f));
		Assert.Equal(1.5f, Game.Cameras.ManualHeightChange, 2);
		float Far = Vector3.Distance(Cam.position, CarPos);
		Area.SendMessage("OnScroll", 600f);
		Assert.Equal(20f, Game.Cameras.ManualZoomChange);
		Seconds(6f);
		Assert.True(Vector3.Distance(Cam.position, CarPos) > Far + 10f);
		Assert.Equal(20f, Game.Cameras.ManualZoomChange);

		UICamera.MouseOrTouch A = new UICamera.MouseOrTouch { current = Area, dragStarted = true, pos = new Vector2(0f, 0f) };
		UICamera.MouseOrTouch B = new UICamera.MouseOrTouch { current = Area, dragStarted = true, pos = new Vector2(100f, 0f) };
		UICamera.activeTouches.Add(A);
		UICamera.activeTouches.Add(B);
		Area.SendMessage("OnDrag", Vector2.zero);
		B.pos = new Vector2(400f, 0f);
		Area.SendMessage("OnDrag", Vector2.zero);
		UICamera.activeTouches.Clear();
		Assert.Equal(20f - 3f * 170f * Time.deltaTime, Game.Cameras.ManualZoomChange, 2);

		Area.SendMessage("OnDoubleClick");
		Assert.Equal(0f, Game.Cameras.ManualZoomChange);
		Assert.Equal(0f, Game.Cameras.ManualHeightChange);
	}

	// The underwater overlay shows while the camera is below the water surface.
	[Fact]
	public void UnderwaterOverlayFollowsTheCamera()
	{
		GameObject Overlay = Game.Button("UnderwaterOverlay");
		Cam.position = new Vector3(0f, -5f, 400f);
		Frames(1);
		Assert.True(Overlay.activeSelf);
		Cam.position = new Vector3(0f, 5f, 400f);
		Frames(1);
		Assert.False(Overlay.activeSelf);
	}
}
