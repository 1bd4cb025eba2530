/*
 * Plays through the main menu, from the first start up to loading the world, and checks funds and
 * fuel labels, camera flights between sheets, options, level selection, quitting, notifications
 * and message boxes, and buying fuel or funds. Menu gets a fresh Play past the offline login box,
 * Click insists that each named button accepts its click, and FuelShown turns litres into the
 * percentage the menu shows. Restarted Plays keep the same prefs folder, which is how saving is
 * checked. The camera positions asserted are where the Welcome and Garage sheets place it.
 */
using System.Globalization;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class MenuTests
	{
		// Plays from the start to the Welcome sheet and closes the box the offline login opens there.
		internal static Play Menu(Play p)
		{
			p.Do("wait 4", "click MessageOk", "wait 0.5");
			return p;
		}

		static void Click(Play p, params string[] names)
		{
			foreach (string n in names)
				Assert.Equal("\n", p.Do("click " + n));
		}

		static LocalPlayer Local { get { return LocalPlayer.Instance(); } }
		static VehicleProperties Truck { get { return GameObject.Find("_GameData_").GetComponent<GameDataProperties>().GetVehicle(3); } }

		/// <summary>
		/// Converts litres to the rounded percentage of the truck's tank: for a 200 litre tank, 100
		/// litres would show "50%".
		/// </summary>
		static string FuelShown(int litres)
		{
			return Mathf.RoundToInt(litres * 100f / Truck.GetEngine().Tank) + "%";
		}

		[Fact]
		public void J3_FirstAndSavedStartsShowFundsFuelAndTheGarageVehicle()
		{
			using (Play p = new Play())
			{
				p.Do("wait 4");
				Assert.Contains("Unable to load saved data!", p.Log);
				Assert.Contains("100", p.Screen);
				Assert.Contains(FuelShown(100), p.Screen);
				LCDVehicle lcd = GameObject.Find("_GameManager_").GetComponent<MenuGameManager>().GarageSheet.LCD;
				Assert.Equal(Truck.Name, lcd.VehicleName.text);
				Assert.Equal(LCDEngine.GetMaxPower(Truck.GetEngine()) + "HP", lcd.EnginePower.text);
				// AddFunds adds 500 (100 to 600), and the second FuelAd click adds the ad's fuel:
				// 100 to 170 litres, as the restart then shows from the save.
				p.Do("click MessageOk", "wait 0.5", "click AddFunds", "click Fuel", "wait 0.5", "click FuelAd", "click FuelAd", "wait 0.5");
				using (Play q = p.Restart())
				{
					q.Do("wait 4");
					Assert.DoesNotContain("Unable to load saved data!", q.Log);
					Assert.Contains("600", q.Screen);
					Assert.Contains(FuelShown(170), q.Screen);
				}
			}
		}

		[Fact]
		public void J4_EverySheetIsReachedAndLeftThroughItsButtonsAsTheCameraFlies()
		{
			using (Play p = Menu(new Play()))
			{
				Transform eye = Camera.main.transform;
				p.Do("click Garage", "wait 1");
				Assert.Contains(FuelShown(100), p.Screen);
				// One second into the flight the camera's x lies between 1 and 3; after the rest
				// of the flight it is at the garage position.
				Assert.InRange(eye.position.x, 1f, 3f);
				p.Do("wait 1.3");
				Assert.DoesNotContain(FuelShown(100), p.Screen);
				Assert.Contains(Truck.Name, p.Screen);
				Assert.Equal(new Vector3(4f, 2f, -6f), eye.position);
				foreach (string part in new[] { "Vehicles", "Powertrain", "Wheels", "Paints", "Accessories" })
				{
					p.Do("click Garage" + part, "wait 2.3");
					Click(p, part + "Back");
					p.Do("wait 2.3");
					Assert.Equal(new Vector3(4f, 2f, -6f), eye.position);
				}
				Click(p, "GarageBack");
				p.Do("wait 2.3");
				Assert.Equal(new Vector3(0f, 2f, -10f), eye.position);
				foreach (string sheet in new[] { "Shop", "Company", "Options" })
				{
					// Each return to Welcome opens a message box, which must be closed before the
					// next sheet's button is clicked.
					Click(p, "MessageOk");
					p.Do("wait 2.3");
					Assert.Equal(new Vector3(0f, 2f, -10f), eye.position);
					Click(p, sheet);
					p.Do("wait 2.3");
					Assert.NotEqual(new Vector3(0f, 2f, -10f), eye.position);
					Click(p, sheet + "Back");
					p.Do("wait 2.3");
					Assert.Contains(FuelShown(100), p.Screen);
				}
				Click(p, "MessageOk");
				p.Do("wait 2.3");
				Assert.Equal(new Vector3(0f, 2f, -10f), eye.position);
			}
		}

		[Fact]
		public void J5_OptionsChangeThePlayerAndAreSavedOnBack()
		{
			using (Play p = Menu(new Play()))
			{
				p.Do("click Options", "wait 0.5");
				Assert.True(GameObject.Find("OptHigh").GetComponent<UIToggle>().value);
				// Music volume applies at once, and the Buttons option switches the input mode
				// before the sheet is left.
				p.Do("set OptMusic 0.4", "set OptSound 0.5", "set OptButtons true", "set OptLow true", "set OptManual true", "set OptTraffic true");
				Assert.Equal(0.4f, GameObject.Find("_GameManager_").audio.volume);
				Assert.Equal(InputMode.eButtons, Local.InputMode);
				p.Do("click OptionsBack", "wait 0.5");
				using (Play q = Menu(p.Restart()))
				{
					Assert.Equal(0.4f, Local.MusicVolume);
					Assert.Equal(0.5f, Local.SoundFxVolume);
					Assert.Equal(InputMode.eButtons, Local.InputMode);
					Assert.Equal(CTSQuality.eLow, Local.GameQuality);
					// OptManual selects the clutch gearbox; after the restart, Traffic must be
					// false although OptTraffic was set true.
					Assert.Equal(GearboxType.eClutch, Local.Gearbox);
					Assert.False(Local.Traffic);
					q.Do("click Options", "wait 0.5");
					Assert.Equal(0.5f, GameObject.Find("OptSound").GetComponent<UISlider>().value);
				}
			}
		}

		[Fact]
		public void J6_FirstStartGoesThroughLevelSelectAndControlsToTheLoaderForTheWorld()
		{
			using (Play p = new Play())
			{
				// With 11 levels completed, Item13 is locked and Item12 is open; choosing it
				// stores 11 as the selected level.
				PlayerPrefs.SetInt("cur_complete_lv", 11);
				Menu(p).Do("click Levels", "wait 0.6");
				Assert.Equal("Not clickable: Item13\n", p.Do("click Item13"));
				Click(p, "Item12");
				p.Do("wait 0.5", "set CtlWheel true");
				Assert.Equal(11, PlayerPrefs.GetInt("cur_sel_lv"));
				Assert.Contains("Wheel", p.Screen);
				p.Do("click ControlsNext", "wait 1");
				Assert.Equal(InputMode.eWheel, Local.InputMode);
				// ControlsNext applies the chosen wheel input and loads the world scene.
				Assert.Equal("IW_World", Engine.LoadedLevelName);
			}
		}

		[Fact]
		public void J7_ExitSheetQuitsAndEscapeQuitsOnWelcomeOnly()
		{
			using (Play p = Menu(new Play()))
			{
				// Escape does nothing while the Garage sheet is open and quits only on Welcome.
				p.Do("click Garage", "wait 2.3", "key Escape");
				Assert.False(Engine.Quit);
				p.Do("click GarageBack", "wait 2.3", "key Escape");
				Assert.True(Engine.Quit);
			}
			using (Play p = Menu(new Play()))
			{
				Click(p, "Exit");
				p.Do("wait 0.5");
				Assert.True(Engine.Quit);
				Assert.Contains("Application.Quit", p.Log);
			}
		}

		[Fact]
		public void J8_NotificationsQueueAndAMessageBoxPausesTimeUntilOk()
		{
			using (Play p = new Play())
			{
				p.Do("wait 4");
				// Without Menu the login's failure box stays open; it sets timeScale to 0, so
				// Time.time does not advance during the one second wait.
				Assert.Contains(p.Screen, s => s.StartsWith("Connection to server failed!"));
				Assert.Equal(0f, Time.timeScale);
				float time = Time.time;
				p.Do("wait 1");
				Assert.Equal(time, Time.time);
				p.Do("click MessageOk", "wait 0.5");
				Assert.Equal(1f, Time.timeScale);
				Assert.DoesNotContain(p.Screen, s => s.StartsWith("Connection to server failed!"));
				Assert.Contains("HTTP Error", p.Screen);
				// The fuel ad's notification waits behind the HTTP error one and shows only once
				// that one is gone.
				p.Do("click Fuel", "wait 0.5", "click FuelAd", "click FuelAd", "wait 0.5");
				Assert.DoesNotContain("Fuel added!", p.Screen);
				p.Do("wait 8");
				Assert.Contains("Fuel added!", p.Screen);
				Assert.DoesNotContain("HTTP Error", p.Screen);
				Transform banner = GameObject.Find("Notification").transform;
				p.Do("wait 6", "click Options", "wait 0.5", "set OptLow true", "wait 0.5");
				// Changing quality mid-slide leaves the banner between 301 and 400; a second later
				// it has settled at 300.
				Assert.InRange(banner.localPosition.y, 301f, 400f);
				p.Do("wait 1");
				Assert.Equal(300f, banner.localPosition.y);
			}
		}

		[Fact]
		public void J9_FuelIsBoughtWithFundsOrAddedFreeForAnAd()
		{
			using (Play p = Menu(new Play()))
			{
				// The slider takes a fraction of the tank, so this sets it to 160 litres whatever
				// the tank size.
				string level = (160f / Truck.GetEngine().Tank).ToString(CultureInfo.InvariantCulture);
				p.Do("click Fuel", "wait 0.5", "set FuelTank " + level);
				Assert.Contains("$60", p.Screen);
				p.Do("click FuelPay", "wait 0.5");
				Assert.Equal(160, Local.Fuel);
				Assert.Equal(38, Local.Funds);
				p.Do("click Fuel", "wait 0.5", "click FuelAd");
				Assert.Contains("Add Fuel", p.Screen);
				p.Do("click FuelAd", "wait 0.5");
				// The ad adds AdValue without touching funds; 160 litres becoming 230 shows
				// AdValue is 70.
				Assert.Equal(160 + Local.AdValue, Local.Fuel);
				Assert.Equal(38, Local.Funds);
				Assert.Contains(FuelShown(230), p.Screen);
			}
		}

		[Fact]
		public void J10_CoinVideoAdds500ToFundsAndTheLabel()
		{
			using (Play p = Menu(new Play()))
			{
				p.Do("click AddFunds");
				// Each AddFunds adds 500, and the total is saved straight to PlayerPrefs.
				Assert.Contains("600", p.Screen);
				p.Do("click AddFunds");
				Assert.Contains("1100", p.Screen);
				Assert.Equal(1100, PlayerPrefs.GetInt("Funds"));
				Assert.Equal(2, Local.AdConf);
			}
		}

		[Fact]
		public void FuelBelowTheTankOrBeyondTheFundsIsNotBought()
		{
			using (Play p = Menu(new Play()))
			{
				// A level under the current fuel is priced $0.00, a full tank is beyond 100 funds,
				// and neither is bought.
				p.Do("click Fuel", "wait 0.5", "set FuelTank 0.1", "click FuelPay");
				Assert.Contains("$0.00", p.Screen);
				p.Do("set FuelTank 1", "click FuelPay", "wait 0.5");
				Assert.Equal(100, Local.Funds);
				Assert.Equal(100, Local.Fuel);
				Assert.DoesNotContain(p.Screen, s => s.StartsWith("$"));
			}
		}

		[Fact]
		public void LevelPagesStopAtBothEnds()
		{
			using (Play p = Menu(new Play()))
			{
				// The second click during the 0.6 s slide must not move further: one page is 1280,
				// and the pages stop at -2560 and at 0.
				p.Do("click Levels", "wait 0.6", "click LevelsRight", "click LevelsRight", "wait 0.6");
				Transform pages = GameObject.Find("LevelPages").transform;
				Assert.Equal(-1280f, pages.localPosition.x, 2);
				p.Do("click LevelsRight", "wait 0.6", "click LevelsRight", "wait 0.6");
				Assert.Equal(-2560f, pages.localPosition.x, 2);
				p.Do("click LevelsLeft", "wait 0.6", "click LevelsLeft", "wait 0.6", "click LevelsLeft", "wait 0.6");
				Assert.Equal(0f, pages.localPosition.x, 2);
			}
		}

		[Fact]
		public void StartAfterJobsSkipsTheControlsSheet()
		{
			using (Play p = Menu(new Play()))
			{
				// With jobs already done, Start goes straight to the world without the controls
				// sheet.
				Local.Jobs = 3;
				p.Do("click Start", "wait 2");
				Assert.Equal("IW_World", Engine.LoadedLevelName);
			}
		}
	}
}
