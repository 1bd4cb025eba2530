/*
 * Drives the game through the Play harness with scripted steps (clicks, presses, waits, triggers
 * and set values). It checks the fuel station, the pause-menu help, the quit dialog and app quit
 * against funds, fuel level, screen text and saved prefs. Most tests build the world through
 * WorldTests.World, and AtFuel adds the trigger between the station and the truck. LocalPlayer
 * fields such as Spawn, Fuel and Funds are set before the world loads, and the world takes them up
 * when it loads.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ServicesTests
	{
		// The world with the truck entering the fuel station's cell from the west.
		static CTSGameManager AtFuel(Play p)
		{
			// Spawn has to be set before World loads the level; the first part names the start
			// cell, as WorldTests' J29 shows for "3_7".
			LocalPlayer.Instance().Spawn = "5_7 IWWest";
			CTSGameManager gm = WorldTests.World(p);
			p.Do("trigger FuelStation(Clone) Heavy Truck(Clone)", "wait 0.5");
			return gm;
		}

		[Fact]
		public void J38_AtAFuelStationTheFuelButtonSellsFuelWhileStoppedAndAnAdFillsUpForFree()
		{
			using (Play p = MenuTests.Menu(new Play()))
			{
				LocalPlayer.Instance().Spawn = "5_7 IWWest";
				// The world is reached through the menu's Start and ControlsNext buttons rather
				// than through AtFuel, then the station trigger is fired the same way.
				p.Do("click Start", "wait 2", "click ControlsNext", "wait 4", "trigger FuelStation(Clone) Heavy Truck(Clone)", "wait 0.5");
				CTSGameManager gm = (CTSGameManager)GameManager.Instance();
				// Clicking the station while still accelerating must be refused with the stop
				// message.
				p.Do("press Accel", "wait 1", "click FuelStation");
				Assert.Contains("You have to Stop!", p.Screen);
				p.Do("release Accel", "press Brake", "wait 2", "release Brake", "click FuelStation", "wait 1.5", "set FuelTank 0.5");
				float fuel = gm.VIM.GetFuelLevel();
				// Expected purchase is the gap up to 150, rounded, at one unit of funds per litre
				// from 100. For example, a level of 92.4 gives 58 litres and leaves funds of 42.
				int litres = Mathf.RoundToInt(150f - fuel);
				p.Do("click FuelPay", "wait 1");
				Assert.Equal(100 - litres, LocalPlayer.Instance().Funds);
				Assert.Equal(fuel + litres, gm.VIM.GetFuelLevel(), 3);
				fuel = gm.VIM.GetFuelLevel();
				// FuelAd is clicked twice, but the next asserts expect a single 70-litre fill with
				// funds untouched.
				p.Do("click FuelStation", "wait 1.5", "click FuelAd", "click FuelAd", "wait 1");
				Assert.Equal(fuel + 70, gm.VIM.GetFuelLevel(), 0);
				Assert.Contains("Fuel added!", p.Screen);
				Assert.DoesNotContain("You have to Stop!", p.Screen);
				Assert.Equal(100 - litres, LocalPlayer.Instance().Funds);
				// Leaving the trigger must hide the fuel button again.
				p.Do("untrigger FuelStation(Clone) Heavy Truck(Clone)");
				Assert.False(GameMenuHelper.Instance.FuelBtn.gameObject.activeSelf);
			}
		}

		// From the pause menu the truck, off the road, is paid back onto the road at the spawn cell's entry; out of fuel,
		// a video tops it up where it stands.
		[Theory]
		[InlineData(100, "click Exit|click Help", "click HelpPay", 30)]
		[InlineData(0, "click MessageOk", "click HelpAd", 100)]
		public void J39_HelpPutsTheTruckBackOnTheRoadWithTwentyLitres(int fuel, string open, string choice, int funds)
		{
			using (Play p = new Play())
			{
				LocalPlayer.Instance().Fuel = fuel;
				CTSGameManager gm = WorldTests.World(p);
				Transform truck = gm.LocalVehicle.transform;
				// Tilting while accelerating steers the truck away, then braking brings it to rest
				// before help is opened.
				p.Do("press Accel", "tilt 0.5", "wait 3", "release Accel", "tilt 0", "press Brake", "wait 3", "release Brake");
				float before = gm.VIM.GetFuelLevel();
				Vector3 at = truck.position;
				// A row's open steps are packed into one string and split on '|' into separate
				// steps.
				p.Do(open.Split('|'));
				Assert.Contains("Pay $70", p.Screen);
				p.Do(choice, "wait 2");
				// Both rows add 20 litres. Paying costs 70, so 100 funds become 30, while the ad
				// row keeps its 100.
				Assert.Equal(before + 20, gm.VIM.GetFuelLevel(), 3);
				Assert.Equal(funds, LocalPlayer.Instance().Funds);
				Assert.Equal(1f, Time.timeScale);
				Assert.Equal(180f, truck.eulerAngles.y, 0);
				// Paid help puts the truck 0.8 above the spawn cell's first west entry. The ad
				// row, with an empty tank, leaves it where it stopped.
				Assert.Equal(fuel > 0 ? IWPlayer.Instance.Cell.TrafficWestEntries[0].transform.position + 0.8f * Vector3.up : at, truck.position);
			}
		}

		[Fact]
		public void J40_ExitPausesNoResumesYesSavesAndGoesToTheMenuThroughTheLoader()
		{
			using (Play p = new Play())
			{
				CTSGameManager gm = WorldTests.World(p);
				Transform truck = gm.LocalVehicle.transform;
				p.Do("press Accel", "wait 2", "click Exit");
				// Position is taken right after Exit; if it is unchanged a second later, the game
				// was paused.
				Vector3 at = truck.position;
				p.Do("wait 1");
				Assert.Equal(at, truck.position);
				Assert.Contains("Quit to the menu?", p.Screen);
				p.Do("click QuitNo", "wait 1");
				Assert.NotEqual(at, truck.position);
				Assert.DoesNotContain("Quit to the menu?", p.Screen);
				// QuitYes first goes through LevelLoader, and by then the save holds the default
				// spawn "8_7 IWWest" and a travelled distance.
				p.Do("click Exit", "click QuitYes", "wait 1");
				Assert.Equal("LevelLoader", Engine.LoadedLevelName);
				Assert.Contains("\"Spawn\":\"8_7 IWWest\"", PlayerPrefs.GetString("save"));
				Assert.True(PlayerPrefs.GetInt("Distance_use") > 0);
				p.Do("wait 3");
				Assert.Equal("Menu", Engine.LoadedLevelName);
			}
		}

		[Fact]
		public void QuittingTheAppSavesTheTankAndTheCameraFirst()
		{
			using (Play p = new Play())
			{
				CTSGameManager gm = WorldTests.World(p);
				p.Do("press Accel", "wait 2", "click Camera", "click Exit", "click QuitApp");
				// Right after QuitApp the app has not quit yet, but the fuel (as a truncated int)
				// and the camera choice are already saved. Quit only follows after the next wait.
				Assert.False(Engine.Quit);
				Assert.Equal((int)gm.VIM.GetFuelLevel(), PlayerPrefs.GetInt("Fuel"));
				Assert.Contains("\"DriveCam\":0", PlayerPrefs.GetString("save"));
				p.Do("wait 1");
				Assert.True(Engine.Quit);
			}
		}

		[Fact]
		public void TooLittleMoneyBuysNoFuelAndNoHelp()
		{
			using (Play p = new Play())
			{
				// 60 is below the 70 that help costs; the tank is also set full before paying for
				// fuel.
				LocalPlayer.Instance().Funds = 60;
				CTSGameManager gm = AtFuel(p);
				float fuel = gm.VIM.GetFuelLevel();
				p.Do("click FuelStation", "wait 1.5", "set FuelTank 1", "click FuelPay", "wait 1");
				p.Do("click Exit", "click Help", "wait 0.5", "click HelpPay", "wait 2");
				// Both purchases are refused with the same toast, leaving fuel, funds and the fuel
				// purchase panel as they were.
				Assert.Contains("CytarenSdk toast: No Enough Money !", p.Log);
				Assert.Equal(fuel, gm.VIM.GetFuelLevel());
				Assert.Equal(60, LocalPlayer.Instance().Funds);
				Assert.False(GameMenuHelper.Instance.BuyFuel.gameObject.activeSelf);
			}
		}
	}
}
