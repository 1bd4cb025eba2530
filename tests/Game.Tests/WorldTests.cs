/*
 * Loads the world level and checks the truck's spawn and controls, the minimap files and start
 * overlay, cell streaming with origin shifting, GPS route hints and cell reuse. World is the
 * shared entry point for the other test classes. It loads IW_World, waits three seconds and
 * returns the game manager, so LocalPlayer settings must be made before calling it. Live finds an
 * active cell by its name, which these tests compare with cell keys.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class WorldTests
	{
		// Loads the world the way the loader does, once the menu has set what it sets, and waits for the truck.
		public static CTSGameManager World(Play p)
		{
			Application.LoadLevel("IW_World");
			// At 0.3 s there is still no vehicle and the overlay is playing (see J29), so three
			// seconds covers the minimap and the truck spawn.
			p.Do("wait 3");
			return (CTSGameManager)GameManager.Instance();
		}

		/// <summary>
		/// Array.Find gives null when no active cell has that name, which is how tests check that a
		/// cell is not streamed in.
		/// </summary>
		static IWCell Live(string key) { return System.Array.Find(TrafficTests.Live<IWCell>(), c => c.name == key); }

		[Fact]
		public void J22_TruckStandsOnTheSpawnRoadWithItsControls()
		{
			using (Play p = new Play())
			{
				CTSGameManager gm = World(p);
				GameObject truck = gm.LocalVehicle;
				Assert.NotNull(truck.GetComponent<IWPlayer>());
				Assert.Equal("8_7", IWPlayer.Instance.Cell.GetKey());
				// At the default spawn 8_7, the truck stands 0.8 above the first destination of
				// the west entry. At other spawns it stands 0.8 above the entry itself.
				Assert.Equal(IWPlayer.Instance.Cell.TrafficWestEntries[0].Destinations[0].transform.position + 0.8f * Vector3.up, truck.transform.position);
				Assert.NotNull(GameObject.Find("TiltInput"));
				// Tilt steering is in use, so the button input object must not exist.
				Assert.Null(GameObject.Find("ButtonInput"));
				Assert.Equal("3", GameMenuHelper.Instance.CameraName.text);
				Assert.True(gm.VIM.Headlamps[0].activeSelf);
				Assert.False(OverlayManager.Instance.IsPlaying());
			}
		}

		[Fact]
		public void J29_SessionStartsAtTheSavedSpawnOnceTheMinimapIsMade()
		{
			using (Play p = new Play())
			{
				LocalPlayer.Instance().Spawn = "3_7 IWWest";
				string otherLand = Path.Combine(Application.persistentDataPath, "seamap0_0-0.png");
				// An empty file under a different map name must survive the minimap build
				// untouched.
				File.WriteAllBytes(otherLand, new byte[0]);
				Application.LoadLevel("IW_World");
				p.Do("wait 0.3");
				Assert.Null(((CTSGameManager)GameManager.Instance()).LocalVehicle);
				Assert.True(OverlayManager.Instance.IsPlaying());
				CTSGameManager gm = World(p);
				Assert.Equal(17, IWManager.Instance.Cells.Count);
				// The minimap is written under the harness folder's data directory, and 17 cells
				// are set up by then.
				Assert.True(File.Exists(Path.Combine(p.Folder, "data", "map0_0-1.png")));
				Assert.True(File.Exists(otherLand));
				Assert.Equal("3_7", IWPlayer.Instance.Cell.GetKey());
				Assert.Equal(IWPlayer.Instance.Cell.TrafficWestEntries[0].transform.position + 0.8f * Vector3.up, gm.LocalVehicle.transform.position);
				Assert.NotNull(IWManager.Instance.RouteTarget);
				Assert.False(OverlayManager.Instance.IsPlaying());
				Assert.NotNull(GameObject.Find("IW_Traffic"));
			}
		}

		[Fact]
		public void J30_CellsStreamAroundTheTruckAndTheOriginFollowsIt()
		{
			using (Play p = new Play())
			{
				CTSGameManager gm = World(p);
				// At the start 6_7 is not loaded; 12 s of driving must stream it in as a
				// roundabout and drop 9_8.
				Assert.Null(Live("6_7"));
				p.Do("press Accel", "wait 12");
				Assert.Equal("7_7", IWPlayer.Instance.Cell.GetKey());
				Assert.IsType<IWRoundabout>(Live("6_7"));
				Assert.Null(Live("9_8"));
				Vector3 before = gm.LocalVehicle.transform.position;
				int distance = gm.VIM.TravelDistance;
				// Shifting the origin puts 7_7 at zero, and the truck moves 108 along z with it.
				gm.UpdateWorldOrigin();
				Assert.Equal(Vector3.zero, Live("7_7").transform.position);
				Assert.Equal(before.z + 108f, gm.LocalVehicle.transform.position.z, 3);
				p.Do("wait 0.1");
				// TravelDistance may only grow by 1 to 5 in 0.1 s, so the shift is not counted as
				// travel.
				Assert.InRange(gm.VIM.TravelDistance - distance, 1, 5);
				p.Do("wait 20");
				Assert.IsType<IWOverpassIntersection>(IWPlayer.Instance.Cell);
				// After 20 s more the truck is in an overpass cell and 8_7 has been released.
				Assert.Null(Live("8_7"));
			}
		}

		[Fact]
		public void J31_RouteToTheNearestPickupShowsArrowAndDistanceAndEndsOnArrival()
		{
			using (Play p = new Play())
			{
				World(p);
				Assert.Contains("6km", p.Screen);
				// The 6km route starts with the west-to-east arrow at the spawn junction and ends
				// in the cargo cell with its turn-left arrow lit.
				Assert.True(((IWIntersection)IWPlayer.Instance.Cell).W2E.activeSelf);
				p.Do("press Accel", "wait 10");
				Assert.DoesNotContain("6km", p.Screen);
				Assert.True(((IWCargoCell)IWPlayer.Instance.Cell).EnterTurnLeft.activeSelf);
			}
		}

		[Fact]
		public void RouteFromARoundaboutTurnsOffTowardsTheNearestPickup()
		{
			using (Play p = new Play())
			{
				LocalPlayer.Instance().Spawn = "6_7 IWWest";
				World(p);
				Assert.Contains("12km", p.Screen);
				// From the roundabout, the third arrow points the way to a pickup 12km off.
				Assert.True(((IWRoundabout)IWPlayer.Instance.Cell).Arrows[2].activeSelf);
			}
		}

		[Fact]
		public void LeavingTheRouteRoutesAgainFromWhereTheTruckIs()
		{
			using (Play p = new Play())
			{
				World(p);
				p.Do("click GPS", "click GPSPickup2", "wait 0.5");
				Assert.Contains("12km", p.Screen);
				p.Do("press Accel", "wait 10");
				Assert.Equal("7_7", IWPlayer.Instance.Cell.GetKey());
				// The pickup is still reached from the side first chosen: round the loop and back through the junction.
				Assert.Contains("78km", p.Screen);
			}
		}

		[Fact]
		public void AReleasedCellIsReusedForTheNextCellOfItsKind()
		{
			using (Play p = new Play())
			{
				World(p);
				IWCell curve = Live("9_8");
				p.Do("press Accel", "wait 20");
				// The object that held 9_8 is renamed for 6_8 and switched back on, rather than a
				// new one being made.
				Assert.Equal("6_8", curve.name);
				Assert.True(curve.gameObject.activeSelf);
			}
		}

		[Fact]
		public void ANewSessionUsesTheCachedMinimap()
		{
			Play first = new Play();
			World(first);
			using (Play p = first.Restart())
			{
				Assert.NotNull(World(p).LocalVehicle);
				// The second session must not render map cells again, because the first one left
				// the minimap files on disk.
				Assert.DoesNotContain("RenderMapCell", p.Log);
			}
		}
	}
}
