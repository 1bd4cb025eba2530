/*
 * Plays the cargo loop end to end through Play scripts: load the world with the heavy (3) or light
 * (2) truck, drive into the cargo centre's cell 7_7, take a job from the cargo's prompt, drive to
 * the destination and deliver at its parking bay. The helpers build on each other: World sets the
 * player before loading, AtCargo adds the drive, TakeJob adds the prompt clicks, and Centre finds
 * a cell's centre for the checks. Results are read from the game manager, the player's funds,
 * PlayerPrefs and the on-screen text.
 */
using Player;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class CargoTests
	{
		// Loads the world with the given vehicle driven.
		static CTSGameManager World(Play p, int vehicle)
		{
			// These are set before WorldTests.World loads the world, so the session starts with
			// them. Vehicle 3 is the heavy truck and 2 the light one, as the truck names in the
			// theories show.
			LocalPlayer.Instance().RealGameplay = true;
			LocalPlayer.Instance().VehicleID = vehicle;
			return WorldTests.World(p);
		}

		// From the spawn east into the cargo centre's cell 7_7, stopped.
		static CTSGameManager AtCargo(Play p, int vehicle)
		{
			CTSGameManager gm = World(p, vehicle);
			ToCargo(p);
			return gm;
		}

		static void ToCargo(Play p)
		{
			// ToCargo uses the same fixed timings for both trucks: 10 s of throttle, then 3 s of
			// braking.
			p.Do("press Accel", "wait 10", "release Accel", "press Brake", "wait 3", "release Brake");
		}

		static void TakeJob(Play p, string cargo, string truck)
		{
			// The 0.5 s wait lets the destination panel open before TakeJob is clicked. The 2 s
			// wait lets the job settle before the caller asserts.
			p.Do("trigger " + cargo + " " + truck, "click Trailer", "wait 0.5", "click TakeJob", "wait 2");
		}

		// The hitched truck faces west on the cargo lot: west to the junction, left, and south towards 8_6 until the
		// destination's cell 7_6 has loaded; stopped.
		static void ToDestination(Play p)
		{
			p.Do("press Accel", "wait 8", "tilt -0.5", "wait 0.8", "tilt 0", "wait 3", "release Accel", "press Brake", "wait 2", "release Brake");
		}

		// The hitched truck faces west on the lot at Trier (7_6): west, right at the curve, right at the junction, east
		// through 7_7, left at the roundabout and north until the destination's cell 5_8 has loaded; stopped.
		static void FromTrier(Play p)
		{
			p.Do("press Accel", "wait 8", "tilt 0.5", "wait 0.9", "tilt 0", "wait 4.5", "tilt 0.5", "wait 0.6", "tilt 0", "wait 7",
				"tilt -0.5", "wait 0.5", "tilt 0", "wait 5", "release Accel", "press Brake", "wait 3", "release Brake");
		}

		/// <summary>
		/// Matches a cargo centre by the name of the IWCell above it, such as "7_7", and returns
		/// the first match in FindObjectsOfType's order. It returns null when no found centre sits
		/// in a cell of that name.
		/// </summary>
		static IWCargoCenter Centre(string cell)
		{
			foreach (IWCargoCenter cc in Object.FindObjectsOfType(typeof(IWCargoCenter)))
				if (cc.GetComponentInParent<IWCell>().name == cell) return cc;
			return null;
		}

		[Theory]
		[InlineData(3)]
		[InlineData(2)]
		public void J33_ACargoCentreSetsOutItsJobsAtItsSpawnsWhenItsCellLoads(int vehicle)
		{
			using (Play p = new Play())
			{
				// Only the world is loaded here, with no driving. The 7_7 centre has already set
				// out its cargo: a Trailer for the heavy truck or LightCargo for the light one.
				World(p, vehicle);
				IWCargoCenter cc = Centre("7_7");
				CargoBase cb = vehicle == 3 ? (CargoBase)cc.GetComponentInChildren<Trailer>() : cc.GetComponentInChildren<LightCargo>();
				Assert.Contains(cc.Spawns, s => Vector3.Distance(s.position, cb.transform.position) < 0.01f);
				Assert.Same(cc, cb.CargoCenter);
				// The job's LightTruck flag follows the driven vehicle, and only the trailer
				// carries a Tag child.
				Assert.Equal(vehicle == 2, cb.Job.LightTruck);
				Assert.Contains(cb.Job.Name, new[] { "Electronics", "Food", "Machinery" });
				Assert.Equal(vehicle == 3, cb.GetComponentInChildren<Tag>() != null);
				Assert.False(cc.IsParkingEnabled());
			}
		}

		[Theory]
		[InlineData(3, "BoxTrailer(Clone)", "Heavy Truck(Clone)")]
		[InlineData(2, "LightCargo(Clone)", "Light Truck(Clone)")]
		public void J34_TakingAJobHitchesOrLoadsTheCargoAndRoutesToTheDestination(int vehicle, string cargo, string truck)
		{
			using (Play p = new Play())
			{
				CTSGameManager gm = AtCargo(p, vehicle);
				CargoBase cb = Host.Find(cargo).GetComponent<CargoBase>();
				// Before the job is taken, the destination list already names Trier. Its cell 7_6
				// then becomes both the job's destination and the route target.
				p.Do("trigger " + cargo + " " + truck, "click Trailer", "wait 0.5");
				Assert.Contains("Trier: Joe's Machinery", p.Screen);
				p.Do("click TakeJob", "wait 2");
				Assert.Same(cb, gm.VIM.Cargo);
				Assert.Same(cb.Job, gm._job);
				Assert.Equal("7_6", gm._job.Destination);
				Assert.Equal("7_6", IWManager.Instance.RouteTarget.key);
				// Travel distance starts near zero when the job is taken. Only the heavy truck
				// keeps the cargo object active, hitched by a joint to the truck's rigidbody. The
				// light truck's cargo object goes inactive and shows instead as the truck's
				// VisualCargo.
				Assert.InRange(gm.VIM.TravelDistance, 0, 1);
				Assert.Contains("Job received!\n'" + gm._job.Name + "'", p.Screen);
				Assert.Equal(vehicle == 3, cb.gameObject.activeSelf);
				if (vehicle == 3) Assert.Same(gm.LocalVehicle.rigidbody, ((Trailer)cb).Joint.connectedBody);
				else Assert.True(((LightTruck)gm.VIM).VisualCargo.activeSelf);
				// Count is 1 while a job runs; the delivery and cancel tests expect it at 0.
				Assert.Equal(1, PlayerPrefs.GetInt("Count"));
			}
		}

		[Fact]
		public void J35_DeliveringAtTheParkingBayPaysTheRewardAndTheBonusAndSavesJobStatsAndTheCompletedLevel()
		{
			using (Play p = new Play())
			{
				CTSGameManager gm = AtCargo(p, 3);
				TakeJob(p, "BoxTrailer(Clone)", "Heavy Truck(Clone)");
				ToDestination(p);
				CTSVehicle truck = (CTSVehicle)gm.VIM;
				Trailer trailer = truck.Trailer;
				// After ToDestination the trailer must still be hitched, with tow point and anchor
				// within 0.01 of each other.
				Assert.True(Vector3.Distance(truck.TrailerTowPoint.position, trailer.Anchor.position) < 0.01f);
				p.Do("trigger Parking BoxTrailer(Clone)", "click Trailer", "wait 1.5");
				// Funds start at 100 (the cancel test checks this), so anything above that is the
				// delivery reward. For example, 460 after delivery means a reward of 360, shown as
				// "+360"; the bonus click then adds 70 for 530.
				int paid = LocalPlayer.Instance().Funds;
				Assert.True(paid > 100);
				p.Do("wait 6");
				Assert.Contains(p.Screen, s => s.StartsWith("+") && s != "+$70");
				Assert.Contains("+" + (paid - 100), p.Screen);
				p.Do("click RewardBonus", "click RewardOk", "wait 1");
				Assert.Equal(paid + 70, LocalPlayer.Instance().Funds);
				Assert.Contains((paid + 70).ToString(), p.Screen);
				// Delivery unhitches the trailer, clears the job and hands the trailer to the
				// destination's centre. It sets Jobs and cur_complete_lv to 1 and Count back to 0,
				// records destination 1 as used, and logs a distance over 200.
				Assert.Null(truck.Trailer);
				Assert.Null(gm._job);
				Assert.Same(Centre("7_6").transform, trailer.transform.parent);
				Assert.Equal(1, PlayerPrefs.GetInt("Jobs"));
				Assert.Equal(1, PlayerPrefs.GetInt("cur_complete_lv"));
				Assert.Equal(0, PlayerPrefs.GetInt("Count"));
				Assert.Contains(1, LocalPlayer.Instance().UsedDestinations);
				Assert.True(gm.Stats.Distance > 200);
			}
		}

		[Fact]
		public void AtTrierADestinationIsOfferedAndTheJobTakenThereIsDelivered()
		{
			using (Play p = new Play())
			{
				// The session spawns on the Trier lot with the completed level preset to 5. That
				// is the value the delivery must leave unchanged.
				LocalPlayer.Instance().Spawn = "7_6 IWWest";
				PlayerPrefs.SetInt("cur_complete_lv", 5);
				CTSGameManager gm = World(p, 3);
				p.Do("trigger BoxTrailer(Clone) Heavy Truck(Clone)", "click Trailer", "wait 0.5");
				// The job offered at Trier goes to Bremen, whose cell is 5_8.
				Assert.Contains("Bremen: Flints Food & Drinks", p.Screen);
				p.Do("click TakeJob", "wait 2");
				Assert.Equal("5_8", gm._job.Destination);
				Trailer trailer = ((CTSVehicle)gm.VIM).Trailer;
				FromTrier(p);
				p.Do("trigger Parking BoxTrailer(Clone)", "click Trailer", "wait 1.5");
				Assert.True(LocalPlayer.Instance().Funds > 100);
				Assert.Null(gm._job);
				Assert.Equal(5, PlayerPrefs.GetInt("cur_complete_lv"));
				Assert.Same(Centre("5_8").transform, trailer.transform.parent);
			}
		}

		[Theory]
		[InlineData(3, "BoxTrailer(Clone)", "Heavy Truck(Clone)")]
		[InlineData(2, "LightCargo(Clone)", "Light Truck(Clone)")]
		public void J36_AJobRunningAtQuitIsRestoredAndHitchedInTheNextSession(int vehicle, string cargo, string truck)
		{
			// The job is taken in this first session. The session from Restart must bring it back
			// with the same CargoID and destination.
			Play first = new Play();
			CTSGameManager gm = AtCargo(first, vehicle);
			TakeJob(first, cargo, truck);
			int id = gm._job.CargoID;
			using (Play p = first.Restart())
			{
				gm = World(p, vehicle);
				CTSVehicle heavy = gm.VIM as CTSVehicle;
				// After the restart, the heavy truck is rehitched at its tow point. The light
				// truck instead carries the cargo in its mass, 3500 plus three quarters of the
				// job's weight, so a weight of 2000 gives 5000. The log must also hold no
				// exception.
				if (heavy != null) Assert.True(Vector3.Distance(heavy.TrailerTowPoint.position, heavy.Trailer.Anchor.position) < 0.01f);
				else Assert.Equal(3500f + gm._job.Weight * .75f, gm.VIM.rigidbody.mass);
				Assert.DoesNotContain("Exception", p.Log);
				Assert.Equal(id, gm._job.CargoID);
				Assert.Equal("7_6", gm._job.Destination);
			}
		}

		[Fact]
		public void J37_GpsNavigatesToEitherPickupTheFuelStationOrTheJob()
		{
			using (Play p = new Play())
			{
				// With no job, GPS lists the pickups with their distances. GPSPickup2 takes the
				// Trier one (12km) and routes to 7_6, and GPSFuel routes to the fuel station in
				// 5_7, shown as 18km away.
				WorldTests.World(p);
				p.Do("click GPS", "wait 0.5");
				Assert.Contains("Bremen: Easy Materials, 6km", p.Screen);
				Assert.Contains("Trier: Joe's Machinery, 12km", p.Screen);
				p.Do("click GPSPickup2", "wait 0.5");
				Assert.Equal("7_6", IWManager.Instance.RouteTarget.key);
				p.Do("click GPS", "wait 0.5", "click GPSFuel", "wait 0.5");
				Assert.Equal("5_7", IWManager.Instance.RouteTarget.key);
				Assert.Contains("18km", p.Screen);
				ToCargo(p);
				TakeJob(p, "BoxTrailer(Clone)", "Heavy Truck(Clone)");
				// Once a job runs, the list drops the Bremen pickups and offers the job to Trier,
				// and GPSJob routes there.
				p.Do("click GPS", "wait 0.5", "click GPSFuel", "wait 0.5", "click GPS", "wait 0.5");
				Assert.DoesNotContain(p.Screen, s => s.StartsWith("Bremen"));
				Assert.Contains("Trier: Joe's Machinery", p.Screen);
				p.Do("click GPSJob", "wait 0.5");
				Assert.Equal("7_6", IWManager.Instance.RouteTarget.key);
			}
		}

		[Fact]
		public void GpsSaysSoWhenNoFuelStationIsInReach()
		{
			using (Play p = new Play())
			{
				WorldTests.World(p);
				// Turning off destinations on 5_7, the fuel station's cell, leaves no fuel station
				// to route to. The pickups are still listed with their distances.
				IWManager.Instance.Cells["5_7"].destinations = false;
				p.Do("click GPS", "wait 0.5", "click GPSFuel", "wait 0.5");
				Assert.Contains("Unable to find path to fuel station!", p.Screen);
				Assert.Contains("6km", p.Screen);
			}
		}

		// The world's jobs were made for the heavy truck set in the scene, the light truck is driven.
		[Fact]
		public void ALightTruckCannotTakeATrailer()
		{
			using (Play p = new Play())
			{
				// The world is loaded directly rather than through WorldTests.World. At 0.1 s the
				// manager's test vehicle is switched to the light truck, before the 3 s wait that
				// precedes the trigger.
				Application.LoadLevel("IW_World");
				p.Do("wait 0.1");
				((CTSGameManager)GameManager.Instance()).LocalTestVehicle = 2;
				p.Do("wait 3", "trigger BoxTrailer(Clone) Light Truck(Clone)", "click Trailer", "wait 0.5");
				// The refusal text shows, the destination panel stays closed and no cargo is
				// attached.
				Assert.Contains("You need heavy truck to attach trailers!", p.Screen);
				Assert.False(GameMenuHelper.Instance.JobDest.gameObject.activeSelf);
				Assert.Null(((CTSGameManager)GameManager.Instance()).VIM.Cargo);
			}
		}

		[Fact]
		public void CancellingTheDestinationsLeavesTheJobAndTheCargoAsTheyWere()
		{
			using (Play p = new Play())
			{
				CTSGameManager gm = AtCargo(p, 3);
				// The trailer and the truck's position are recorded before the destinations are
				// opened and cancelled.
				Trailer trailer = Host.Find("BoxTrailer(Clone)").GetComponent<Trailer>();
				Vector3 at = gm.LocalVehicle.transform.position;
				p.Do("trigger BoxTrailer(Clone) Heavy Truck(Clone)", "click Trailer", "wait 0.5", "click CancelJob", "wait 0.5");
				// Cancelling closes the panel, re-enables the camera script and takes no job or
				// cargo. The trailer stays with the 7_7 centre and the Count, used-destination key
				// and 100 funds stay as they were.
				Assert.False(GameMenuHelper.Instance.JobDest.gameObject.activeSelf);
				Assert.True(gm.VIM.CameraScript.enabled);
				Assert.Null(gm._job);
				Assert.Null(gm.VIM.Cargo);
				Assert.Same(Centre("7_7"), trailer.CargoCenter);
				// Assert.Equal goes through Equals, which this Vector3 does not override, so the
				// position must match exactly rather than within =='s tolerance.
				Assert.Equal(at, gm.LocalVehicle.transform.position);
				Assert.Equal(0, PlayerPrefs.GetInt("Count"));
				Assert.False(PlayerPrefs.HasKey("Used_destion_i"));
				Assert.Equal(100, LocalPlayer.Instance().Funds);
				// Leaving and re-entering the trigger brings the Trailer prompt back after the
				// cancel.
				p.Do("untrigger BoxTrailer(Clone) Heavy Truck(Clone)", "trigger BoxTrailer(Clone) Heavy Truck(Clone)");
				Assert.True(GameMenuHelper.Instance.Trailer.gameObject.activeSelf);
			}
		}
	}
}
