/*
 * Exercises traffic and pedestrians in the world level: spawned cars, junction lights, physics
 * cars (TrafficLogic) and pooled SimpleTraffic cars placed by hand. It also covers give-way at the
 * roundabout, recycling behind the truck, and pedestrians and agents walking, pausing and going
 * back to their pool. Quiet loads the level with VehicleLimit set to 0, so pool cars only move
 * where Place puts them. Place takes a car from TrafficSystem's pool by index and sets it on a
 * waypoint. Gap measures from a car's raycast origin to a waypoint to tell whether the car stopped
 * at that line.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class TrafficTests
	{
		/// <summary>
		/// FindObjectsOfType returns only active objects as Object[]. CopyTo casts each one into a
		/// typed array, so an empty result gives an empty T[].
		/// </summary>
		internal static T[] Live<T>() where T : Object
		{
			Object[] found = Object.FindObjectsOfType(typeof(T));
			T[] all = new T[found.Length];
			found.CopyTo(all, 0);
			return all;
		}

		// The world with its traffic level, where TrafficSystem is kept from spawning before its first tick.
		static void Quiet(Play p)
		{
			// The level is loaded directly rather than through WorldTests.World, so the limit can
			// be set as soon as TrafficSystem exists.
			Application.LoadLevel("IW_World");
			while (TrafficSystem.Instance() == null) p.Do("wait 0.1");
			TrafficSystem.Instance().VehicleLimit = 0;
			p.Do("wait 1");
		}

		// Sets a car of the pool on a waypoint as TrafficSystem does.
		static SimpleTraffic Place(int i, TrafficWaypoint at)
		{
			SimpleTraffic car = TrafficSystem.Instance().Vehicles[i].GetComponent<SimpleTraffic>();
			// Pose is set before the car is activated, so it never runs a frame at its pooled
			// position.
			car.transform.position = at.transform.position;
			car.transform.rotation = at.transform.rotation;
			car.Resume();
			car.gameObject.SetActive(true);
			return car;
		}

		// The world with the spawn cell's pedestrians out.
		static Play Pedestrians()
		{
			Play p = new Play();
			WorldTests.World(p);
			p.Do("wait 2");
			return p;
		}

		/// <summary>
		/// Measured from RaycastOrigin, so a car whose front stops on the line gives a gap near 0.
		/// </summary>
		static float Gap(SimpleTraffic car, TrafficWaypoint w) { return Vector3.Distance(car.RaycastOrigin.position, w.transform.position); }

		[Fact]
		public void J41_CarsAppearOutOfSightAroundTheTruckAndFollowTheirLanes()
		{
			using (Play p = new Play())
			{
				Vector3 truck = WorldTests.World(p).LocalVehicle.transform.position;
				while (Live<SimpleTraffic>().Length == 0) p.Do("wait 0.1");
				SimpleTraffic car = Live<SimpleTraffic>()[0];
				Vector3 start = car.transform.position;
				Vector3 heading = car.transform.forward;
				// The spawn distance is checked as the sum of the x and z gaps from the truck.
				Assert.True(Mathf.Abs(start.x - truck.x) + Mathf.Abs(start.z - truck.z) > TrafficSystem.Instance().SpawnDistance);
				p.Do("wait 3");
				// Progress is the movement projected on the car's first heading, so it must be 3
				// to 30 metres along its lane in 3 seconds.
				Assert.InRange(Vector3.Dot(car.transform.position - start, heading), 3f, 30f);
			}
		}

		[Fact]
		public void J42_JunctionLightsCycleAndHoldTheirLanes()
		{
			using (Play p = new Play())
			{
				WorldTests.World(p);
				TrafficManager lights = IWPlayer.Instance.Cell.GetComponentInChildren<TrafficManager>();
				// The asserts expect the west-east set to start red with its stop waypoints held,
				// and the north-south set open.
				TrafficSet ns = lights.Sets[0], we = lights.Sets[1];
				Assert.True(we.Lights[0].RedLight.activeSelf && we.Lights[1].RedLight.activeSelf);
				Assert.True(we.Waypoints[0].Stop && we.Waypoints[1].Stop && !ns.Waypoints[0].Stop);
				bool yellow = false;
				// This waits up to 200 × 0.1 s for west-east to open and records whether
				// north-south showed yellow at any sample.
				for (int i = 0; i < 200 && we.Waypoints[0].Stop; i++)
				{
					p.Do("wait 0.1");
					yellow |= ns.Lights[0].YellowLight.activeSelf;
				}
				Assert.True(yellow);
				Assert.True(ns.Lights[0].RedLight.activeSelf && we.Lights[1].GreenLight.activeSelf && !we.Lights[1].RedLight.activeSelf);
				// After the switch the roles are reversed, in both the lights and the stop
				// waypoints.
				Assert.True(ns.Waypoints[1].Stop && !we.Waypoints[1].Stop);
			}
		}

		[Fact]
		public void J43_APhysicsCarFollowsItsLaneToTheStopAtItsEnd()
		{
			using (Play p = new Play())
			{
				WorldTests.World(p);
				while (Live<TrafficLogic>().Length == 0) p.Do("wait 0.5");
				TrafficLogic car = Live<TrafficLogic>()[0];
				Transform end = GameObject.Find("Lane3").transform;
				p.Do("wait 25");
				// After 25 s the physics car must stand within 1.5 m of Lane3 with zero speed.
				Assert.InRange(Vector3.Distance(car.RaycastOrigin.position, end.position), 0f, 1.5f);
				Assert.Equal(0f, car.Speed);
				Assert.DoesNotContain("Exception", p.Log);
			}
		}

		[Fact]
		public void J44_PedestriansTakeTheTargetsOfARevisitedCellWalkThemAndAnAgentRoams()
		{
			using (Play p = Pedestrians())
			{
				// The minimap made and released the cell once: its targets came back free, one taken for each pedestrian.
				int used = 0;
				foreach (IWNPCTarget t in IWPlayer.Instance.Cell.NPCTargets) if (t.Used) used++;
				// NpcTargetPositions.size counts the pedestrians, so used targets must equal it.
				Assert.Equal(IWPlayer.Instance.Cell.NpcTargetPositions.size, used);
				IWNPCMovement npc = Live<IWNPCMovement>()[0];
				Assert.Equal(IWPlayer.Instance.Cell.transform, npc.transform.parent);
				NPCMovementTarget target = npc.LastTarget;
				Vector3 at = npc.transform.position;
				Transform agent = Live<NPCAgent>()[0].transform;
				Vector3 spot = agent.position;
				int reached = 0;
				float walked = 0f, crossed = 0f;
				for (int i = 0; i < 40; i++)
				{
					p.Do("wait 0.5");
					if (npc.LastTarget != target) reached++;
					target = npc.LastTarget;
					// The arguments are evaluated left to right: the old position is passed first,
					// then at takes the new one, so each step adds the distance moved in that half
					// second.
					walked += Vector3.Distance(at, at = npc.transform.position);
					crossed = Mathf.Max(crossed, Vector3.Distance(spot, agent.position));
				}
				// Over 40 × 0.5 s, the pedestrian must reach two new targets and walk over 30 m,
				// and the agent must get over 5 m from where it began.
				Assert.True(reached >= 2 && walked > 30f && crossed > 5f);
			}
		}

		[Fact]
		public void ACarStopsAtARedLightAndGoesOnGreen()
		{
			using (Play p = new Play())
			{
				Quiet(p);
				// line is the stop waypoint right after the east entry, held red while the test
				// starts.
				TrafficWaypoint entry = IWPlayer.Instance.Cell.TrafficEastEntries[0], line = entry.Destinations[0];
				Assert.True(line.Stop);
				SimpleTraffic car = Place(0, entry);
				p.Do("wait 5");
				Assert.InRange(Gap(car, line), 0f, 1f);
				Assert.Equal(0f, car.rigidbody.velocity.magnitude);
				// This waits up to 20 s for green, then 4 s more, and the car must be over 15 m
				// from the entry.
				for (int i = 0; i < 200 && line.Stop; i++) p.Do("wait 0.1");
				p.Do("wait 4");
				Assert.True(Vector3.Distance(car.transform.position, entry.transform.position) > 15f);
			}
		}

		[Fact]
		public void ACarWithoutBrakeLampsStillStopsAtARedLight()
		{
			using (Play p = new Play())
			{
				Quiet(p);
				TrafficWaypoint entry = IWPlayer.Instance.Cell.TrafficEastEntries[0];
				// The brake light is removed from pool car 0 before Place takes the same car.
				TrafficSystem.Instance().Vehicles[0].GetComponent<SimpleTraffic>().BrakeLight = null;
				SimpleTraffic car = Place(0, entry);
				p.Do("wait 5");
				Assert.InRange(Gap(car, entry.Destinations[0]), 0f, 1f);
				Assert.DoesNotContain("Exception", p.Log);
			}
		}

		[Fact]
		public void ACarStopsBehindTheCarAheadAtARedLight()
		{
			using (Play p = new Play())
			{
				Quiet(p);
				TrafficWaypoint entry = IWPlayer.Instance.Cell.TrafficEastEntries[0];
				SimpleTraffic first = Place(0, entry);
				p.Do("wait 3");
				// The second car is placed on the same entry 3 s later and must come to rest 4 to
				// 8 m behind the first.
				SimpleTraffic second = Place(1, entry);
				p.Do("wait 2");
				Assert.InRange(Gap(first, entry.Destinations[0]), 0f, 1f);
				Assert.InRange(second.rigidbody.velocity.magnitude, 0f, 0.1f);
				Assert.InRange(Vector3.Distance(first.transform.position, second.transform.position), 4f, 8f);
			}
		}

		[Fact]
		public void APhysicsCarBrakesEarlyForASlowerCarAhead()
		{
			using (Play p = new Play())
			{
				Quiet(p);
				while (Live<TrafficLogic>().Length == 0) p.Do("wait 0.1");
				TrafficLogic car = Live<TrafficLogic>()[0];
				TrafficWaypoint bend = GameObject.Find("Lane1").GetComponent<TrafficWaypoint>();
				while (Vector3.Distance(car.transform.position, bend.transform.position) > 14f) p.Do("wait 0.02");
				// A car pulls away from the bend as the physics car comes on at full speed.
				SimpleTraffic ahead = Place(0, bend);
				// The physics car gets up to 5 s to close within 9 m of the placed car, then its
				// speed must be 19 or less.
				for (int i = 0; i < 50 && Vector3.Distance(car.transform.position, ahead.transform.position) > 9f; i++) p.Do("wait 0.1");
				Assert.InRange(car.Speed, 0f, 19f);
			}
		}

		[Fact]
		public void SideRoadCarsGiveWayToTheMainRoadAtTheRoundabout()
		{
			using (Play p = new Play())
			{
				LocalPlayer.Instance().Spawn = "6_7 IWWest";
				Quiet(p);
				IWCell r = IWPlayer.Instance.Cell;
				// A car on the main road, held on its way straight through the roundabout.
				SimpleTraffic main = Place(0, r.TrafficEastEntries[0].Destinations[0].Destinations[0]);
				p.Do("wait 0.1");
				// Suspending the main-road car keeps it standing inside the roundabout.
				main.Suspend();
				TrafficWaypoint side = r.TrafficNorthEntries[0], line = side.Destinations[0];
				SimpleTraffic car = Place(1, side);
				p.Do("wait 6");
				// While the main-road car is held, the side-road car must stand at its line. Once
				// that car is resumed, the side-road car must get over 20 m past its entry.
				Assert.InRange(Gap(car, line), 0f, 1f);
				Assert.InRange(car.rigidbody.velocity.magnitude, 0f, 0.5f);
				main.Resume();
				p.Do("wait 10");
				Assert.True(Vector3.Distance(car.transform.position, side.transform.position) > 20f);
			}
		}

		[Fact]
		public void CarsFarPastTheTruckAreRecycledAndPausedCarsHold()
		{
			using (Play p = new Play())
			{
				Transform truck = WorldTests.World(p).LocalVehicle.transform;
				while (Live<SimpleTraffic>().Length == 0) p.Do("wait 0.1");
				// The whole traffic system is suspended, yet recycling still runs below.
				TrafficSystem.Instance().Suspend();
				SimpleTraffic car = Live<SimpleTraffic>()[0];
				// 100 m before the truck along its own heading, the car must hold its place and
				// not be recycled.
				car.transform.position = truck.position - car.transform.forward * 100f;
				p.Do("wait 1.5");
				Assert.Equal(truck.position - car.transform.forward * 100f, car.transform.position);
				// 100 m past the truck, the same car must be switched off within 1.5 s.
				car.transform.position = truck.position + car.transform.forward * 100f;
				p.Do("wait 1.5");
				Assert.False(car.gameObject.activeSelf);
			}
		}

		[Fact]
		public void TrafficOffSpawnsNoCars()
		{
			using (Play p = new Play())
			{
				LocalPlayer.Instance().Traffic = false;
				WorldTests.World(p);
				p.Do("wait 5");
				// With traffic off, no TrafficSystem exists at all, not just an idle one.
				Assert.Null(TrafficSystem.Instance());
				Assert.Empty(Live<SimpleTraffic>());
			}
		}

		[Fact]
		public void AnAgentDrawingFromAGroupWithOtherThingsInItKeepsLookingForAFreeSpot()
		{
			using (Play p = new Play())
			{
				Application.LoadLevel("IW_World");
				while (Live<NPCAgent>().Length == 0) p.Do("wait 0.1");
				NPCAgent walker = Live<NPCAgent>()[0];
				Transform[] spots = walker.Destinations;
				// A limit of 0 makes every spot of this agent full.
				foreach (Transform spot in spots) spot.GetComponent<NPCAgentTarget>().AgentLimit = 0;
				// The lane's children: its two spots, both full, among waypoints and crossings.
				walker.Destinations = new[] { spots[0].parent };
				// Zero delays let the agent retry at once for the whole 5 s.
				walker.DestinationDelayMin = walker.DestinationDelayMax = 0f;
				p.Do("wait 5");
				Assert.Null(walker.Target);
				foreach (Transform spot in spots) spot.GetComponent<NPCAgentTarget>().AgentLimit = 1;
				p.Do("wait 5");
				// Once the spots take one agent each, it must find a target.
				Assert.NotNull(walker.Target);
				Assert.DoesNotContain("Exception", p.Log);
			}
		}

		[Fact]
		public void APedestrianStruckDeadTakesNoTargetSetJustBefore()
		{
			using (Play p = Pedestrians())
			{
				IWNPCMovement npc = Live<IWNPCMovement>()[0];
				NPCMovementTarget last = npc.LastTarget;
				// Every other target is set just before death; after 2 s, LastTarget must still be
				// the one it had.
				foreach (IWNPCTarget t in IWPlayer.Instance.Cell.NPCTargets) if (t != last) npc.SetTarget(t);
				npc.SetDead(true);
				p.Do("wait 2");
				Assert.Equal(last, npc.LastTarget);
			}
		}

		[Fact]
		public void APedestrianAtItsLastTargetWavesNoMoreOnceStoppedAndFinishesOnce()
		{
			using (Play p = Pedestrians())
			{
				IWNPCMovement npc = Live<IWNPCMovement>()[0];
				NPCMovementTarget last = npc.LastTarget;
				// The target it heads for made its last, with no way back.
				last.NextTargets = new NPCMovementTarget[0];
				npc.PrevTarget = null;
				int finished = 0;
				// The callback counts arrivals; the loop waits up to 10 s for the first one.
				npc.SetTarget(last, a => finished++, null);
				for (int i = 0; i < 100 && finished == 0; i++) p.Do("wait 0.1");
				npc.Wave = true;
				// Waving is switched on with a huge idle distance before StopWave, so only
				// StopWave can keep the Wave parameter at 0 for the 2.5 s after.
				npc.IdleWaveDistance = 1000f;
				p.Do("wait 0.3");
				npc.StopWave();
				bool waved = false;
				for (int i = 0; i < 25; i++)
				{
					p.Do("wait 0.1");
					waved |= npc.Animator.GetFloat("Wave") > 0f;
				}
				Assert.False(waved);
				npc.SetTarget(last);
				p.Do("wait 3");
				// Setting the same target again without a callback must not call the earlier one a
				// second time.
				Assert.Equal(1, finished);
			}
		}

		[Fact]
		public void PedestriansPauseWithTheirCellAndReturnToThePoolWhenItIsReleased()
		{
			using (Play p = Pedestrians())
			{
				IWNPCMovement[] npcs = Live<IWNPCMovement>();
				CTSGameManager gm = (CTSGameManager)GameManager.Instance();
				// Suspending must freeze positions, and resuming must let them change again.
				gm.SuspendNPCs();
				Vector3 at = npcs[0].transform.position;
				p.Do("wait 1");
				Assert.Equal(at, npcs[0].transform.position);
				gm.ResumeNPCs();
				p.Do("wait 1");
				Assert.NotEqual(at, npcs[0].transform.position);
				// Releasing the cell deactivates its pedestrians, unparents them and hands them
				// back to the pool that GetNPC draws from.
				IWManager.Instance.ReleaseCell(IWPlayer.Instance.Cell);
				Assert.Empty(Live<IWNPCMovement>());
				Assert.All(npcs, n => Assert.Null(n.transform.parent));
				Assert.Contains(IWManager.Instance.GetNPC(), npcs);
			}
		}
	}
}
