using UnityEngine;
using Xunit;

// Vehicle select, the trailer, the vehicle and its suspension, and the rules they rest on.
public class VehicleTests : GameTest
{
	VehicleData Car { get { return Game.Vehicles.GetActiveVehicle(); } }
	VehicleData Limo { get { return Game.Vehicles.Vehicles[1]; } }
	EVP.VehicleController Drive { get { return Car.Container.GetComponent<EVP.VehicleController>(); } }
	string Text(string Label) { return Game.Label(Label).text; }

	// Restarts on saved miles (total and the taxi's).
	void StartWithMiles(float Total, float Taxi)
	{
		EngineHost.Quit();
		PlayerPrefs.SetFloat("TotalDriveDistance", Total);
		PlayerPrefs.SetFloat("VehicleMileage0", Taxi);
		PlayerPrefs.Save();
		Start();
	}

	// Speed, capacity, mileage, unlock rule, locked overlay, total miles and jobs.
	[Fact]
	public void VehicleSelectShowsEachVehicleAndLocksTheLimo()
	{
		StartWithMiles(2.5f, 1.25f);
		Click("Vehicles");
		Assert.Equal("25 MPH", Text("TopSpeed0"));
		Assert.Equal("30 MPH", Text("TopSpeed1"));
		Assert.Equal("758BHP", Text("Capacity0"));
		Assert.Equal("606BHP", Text("Capacity1"));
		Assert.Equal("1.25 mi", Text("Mileage0"));
		Assert.Equal("0.00 mi", Text("Mileage1"));
		Assert.Contains("2.50[/b][-] total miles driven", Text("MilesDriven"));
		Assert.Contains("0[-] total jobs completed", Text("MilesDriven"));
		Assert.Contains("EARN[33FF33] $300", Text("Unlock1"));
		Assert.True(Game.Button("Locked1").activeSelf);
		Assert.False(Game.Button("Locked0").activeSelf);
		Assert.False(Game.Button("SelectVehicle1").activeInHierarchy);
		Game.Vehicles.SelectVehicle(1);
		Assert.Equal(0, Game.Vehicles.ActiveVehicleId);
	}

	// Only a usable card says it can be driven; a tap on a locked card starts the Pro purchase, which the billing stand-in fails unpaid.
	[Fact]
	public void TapOnALockedCardGivesPurchaseFailed()
	{
		Click("Vehicles");
		Assert.Equal("Unlocked! Tap to drive!", Text("Bottom0"));
		Assert.True(Game.Label("Bottom0").gameObject.activeInHierarchy);
		Assert.False(Game.Label("Bottom1").gameObject.activeInHierarchy);
		Click("Locked1");
		Assert.Equal("Purchase Failed!", Text("PopupTitle"));
		Assert.Contains(Log, L => L.Contains("Error (not charged)"));
		Assert.False(Game.Saves.PlayerAnalytics.HasPurchasedAnything);
		Assert.False(Game.Vehicles.CanUseVehicle(1));
	}

	// Pro unlocks every vehicle; a tap on its card chooses it, and it is the one driven.
	[Fact]
	public void ProMakesTheLimoUsable()
	{
		PlayerPrefs.SetInt("Analytics_HasPurchasedAnything", 1);
		Restart();
		Click("Vehicles");
		Assert.False(Game.Button("Locked1").activeSelf);
		Click("SelectVehicle1");
		Assert.Equal(1, Game.Vehicles.ActiveVehicleId);
		EnterGame();
		Assert.True(Limo.Container.activeSelf);
		Assert.False(Game.Vehicles.Vehicles[0].Container.activeSelf);
	}

	// The unlock label names the first unmet rule: cash, miles, jobs, pro; the overlay goes when all are met.
	[Theory]
	[InlineData(0, "EARN[33FF33] $300")]
	[InlineData(1, "DRIVE 2.00MILES")]
	[InlineData(2, "COMPLETE 2 JOBS")]
	[InlineData(3, "UPGRADE TO PRO")]
	[InlineData(4, "Locked!")]
	public void UnlockLabelShowsTheFirstUnmetRule(int Met, string Shown)
	{
		StartWithMiles(Met >= 2 ? 5f : 3f, 0f);
		Limo.ProNeededToUse = true;
		if (Met >= 1) CashManager.playerCash = 301;
		if (Met >= 3) Game.Missions.TotalJobsCompleted = Game.Saves.PlayerAnalytics.TotalJobsCompleted = 3;
		else Game.Missions.TotalJobsCompleted = Game.Saves.PlayerAnalytics.TotalJobsCompleted = 1;
		if (Met >= 4) Game.Saves.PlayerAnalytics.HasPurchasedAnything = true;
		Click("Vehicles");
		Assert.Contains(Shown, Text("Unlock1"));
		Assert.Equal(Met < 4, Game.Button("Locked1").activeSelf);
		Assert.Equal(Met >= 4, Game.Vehicles.CanUseVehicle(1));
	}

	// The loader goes up and down with its sound and the button's sprite.
	[Fact]
	public void LoaderRaisesAndLowersWithSoundAndButtonSprite()
	{
		EnterGame();
		TrailerController T = Car.TrailerControl;
		Transform Loader = T.SpecialParts[0];
		Click("SpecialAction");
		Assert.Equal("RaiseLoader", Game.Vehicles.SpecialActionButtonSprite.spriteName);
		Frames(1);
		Assert.True(T.HydraulicSound.isPlaying);
		Assert.Equal(1.1f, T.HydraulicSound.pitch);
		Seconds(2f);
		Assert.True(Quaternion.Angle(Quaternion.Euler(-39f, 180f, 180f), Loader.localRotation) < 2f);
		Seconds(2.1f);
		Assert.True(Quaternion.Angle(Quaternion.Euler(12f, 180f, 180f), Loader.localRotation) < 0.5f);
		Assert.False(T.HydraulicSound.isPlaying);

		Click("SpecialAction");
		Assert.Equal("LowerLoader", Game.Vehicles.SpecialActionButtonSprite.spriteName);
		Assert.Equal(0.9f, T.HydraulicSound.pitch);
		Seconds(4.1f);
		Assert.True(Quaternion.Angle(Quaternion.Euler(-90f, 180f, 180f), Loader.localRotation) < 0.5f);
	}

	// A yank the hitch cannot hold.
	void Yank()
	{
		Car.TrailerContainer.transform.position += new Vector3(0f, 0f, -3f);
		Frames(3);
	}

	// A broken hitch makes the trailer heavy and the vehicle slow, shows repair and a first-time hint; repair undoes it.
	[Fact]
	public void BrokenHitchSlowsTheVehicleUntilRepaired()
	{
		EnterGame();
		TrailerController T = Car.TrailerControl;
		Rigidbody Body = T.SelfRigidbody;
		Yank();
		Assert.True(T.IsTrailerBroken);
		Assert.Equal(new[] { 400f, 2f, 5f }, new[] { Body.mass, Body.drag, Body.angularDrag });
		Assert.Equal(LayerMask.NameToLayer("AIVehicles"), T.gameObject.layer);
		Assert.Equal(25f / 2.8f, Drive.maxSpeedForward, 3);
		Assert.Equal(6000f / 1.4f, Drive.maxDriveForce, 1);
		Assert.True(T.TrailerSnapSound.isPlaying);
		Assert.True(Game.Button("RepairTrailer").activeInHierarchy);
		Assert.Equal("Tap the repair button to re-attach the trailer!", Text("MessageText"));

		Click("RepairTrailer");
		Assert.False(T.IsTrailerBroken);
		Assert.Equal(new[] { 600f, 0f }, new[] { Body.mass, Body.drag });
		Assert.Equal(LayerMask.NameToLayer("Bike"), T.gameObject.layer);
		Assert.Equal(25f, Drive.maxSpeedForward);
		Assert.Equal(6000f, Drive.maxDriveForce);
		Assert.True(T.TrailerRepairSound.isPlaying);
		Assert.False(Game.Button("RepairTrailer").activeInHierarchy);
		Assert.NotNull(Car.CarScript.SelfJoint);

		Seconds(6.5f);
		Yank();
		Assert.True(T.IsTrailerBroken);
		Assert.False(Game.Label("MessageText").gameObject.activeInHierarchy);
	}

	// Cargo is loaded on spawn and cleaned up when the trailer goes.
	[Fact]
	public void CargoIsLoadedOnSpawnAndClearedOnQuit()
	{
		EnterGame();
		Assert.NotNull(GameObject.Find("CargoBox(Clone)"));
		Click("Pause");
		Click("QuitToMenu");
		Assert.Null(GameObject.Find("CargoBox(Clone)"));
	}

	// Touching an "AI" car holds the hitch unbreakable for 5 physics steps.
	[Fact]
	public void HitOnAnAICarKeepsTheHitchUnbreakable()
	{
		EnterGame();
		ConfigurableJoint Joint = Car.CarScript.SelfJoint;
		Assert.Equal(500000f, Joint.breakForce);
		GameObject Ai = new GameObject("AICar");
		Ai.tag = "AI";
		Ai.AddComponent<BoxCollider>().size = new Vector3(2f, 1.6f, 2f);
		Ai.transform.position = Car.Container.transform.position + new Vector3(0f, 0.9f, 3f);
		Frames(2);
		Assert.True(Car.CarScript.IsTrailerUnbreakable);
		Assert.Equal(float.PositiveInfinity, Joint.breakForce);
		Car.TrailerContainer.transform.position += new Vector3(0f, 0f, -3f);
		Frames(1);
		Assert.False(Car.TrailerControl.IsTrailerBroken);
		Seconds(0.2f);
		Assert.False(Car.CarScript.IsTrailerUnbreakable);
		Assert.Equal(500000f, Joint.breakForce);
	}

	// Speed, respawn (pose at load, repaired), roll and pitch, flip back on the wheels keeping the heading.
	[Fact]
	public void RespawnRepairsAndFlipSetsTheCarUpright()
	{
		EnterGame();
		Input.SetKey(KeyCode.W, true);
		Seconds(2f);
		Input.SetKey(KeyCode.W, false);
		Assert.Equal(Drive.speed * 3.6f, Game.Vehicles.GetSpeed());
		Assert.True(Game.Vehicles.GetSpeed() > 20f);
		Car.Container.GetComponent<EVP.VehicleDamage>().damage = 10f;
		Game.Button("Respawn").SendMessage("OnClick");
		Assert.True(Car.Container.transform.position.magnitude < 0.01f);
		Assert.Equal(0f, Car.SelfRigidbody.velocity.magnitude);
		Assert.Equal(0f, Car.Container.GetComponent<EVP.VehicleDamage>().damage);

		Car.Container.transform.rotation = Quaternion.Euler(-20f, 40f, 100f);
		Assert.Equal(-20f, Car.CarScript.GetPitchDegrees(), 1);
		Assert.Equal(100f, Car.CarScript.GetRollDegrees(), 1);
		Click("Flip");
		Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 40f, 0f), Car.Container.transform.rotation) < 0.5f);
		Assert.Equal(0f, Car.CarScript.GetRollDegrees(), 1);
		Assert.Equal(0f, Car.CarScript.GetPitchDegrees(), 1);
	}

	// GetFixedDegrees maps any angle into (-180, 180].
	[Theory]
	[InlineData(350f, -10f)]
	[InlineData(-30f, -30f)]
	[InlineData(180f, 180f)]
	[InlineData(540f, 180f)]
	[InlineData(720f, 0f)]
	public void FixedDegrees(float Angle, float Fixed)
	{
		Assert.Equal(Fixed, Game.Vehicles.Vehicles[0].CarScript.GetFixedDegrees(Angle));
	}

	// Without a hitch, marking it unbreakable does nothing.
	[Fact]
	public void MarkUnbreakableNeedsAJoint()
	{
		VehicleHandler Handler = Game.Vehicles.Vehicles[0].CarScript;
		Assert.Null(Handler.SelfJoint);
		Handler.MarkUnbreakableTrailer(5);
		Assert.False(Handler.IsTrailerUnbreakable);
	}

	// Each physics step the springs and dampers follow the curves.
	[Fact]
	public void SuspensionSetsSpringsAndDampersFromTheCurvesEachStep()
	{
		SuspensionLeech Leech = Car.Container.GetComponent<SuspensionLeech>();
		Leech.springCurve = AnimationCurve.Linear(-1f, 3f, 1f, 3f);
		Leech.dampCurvel = AnimationCurve.Linear(-1f, 0.5f, 1f, 0.5f);
		Frames(3);
		Assert.False(Drive.enabled);
		foreach (EVP.Wheel W in Drive.wheels)
		{
			JointSpring S = W.wheelCollider.suspensionSpring;
			Assert.Equal(300f * 9.81f / 0.2f * 2f, S.spring, 0);
			Assert.Equal(0.5f, S.targetPosition, 3);
			Assert.Equal(4500f * (1.24f + 0.5f * 1.24f), S.damper, 0);
		}
		Leech.dampCurvel = AnimationCurve.Linear(-1f, 1f, 1f, 1f);
		Frames(3);
		Assert.Equal(4500f * 2.48f, Drive.wheels[0].wheelCollider.suspensionSpring.damper, 0);
	}
}
