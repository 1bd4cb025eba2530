/*
 * Goes from the Welcome sheet into each garage sheet and checks that vehicles, paints, wheels,
 * engines and accessories show their price or lock, can be previewed on the truck, and are charged
 * and fitted when bought. Sheet moves the Play into a part sheet; Vehicle reads the saved vehicle
 * data and Shown reads the preview truck, so each test can compare funds, active part ids and the
 * preview's meshes or materials. Every start has funds of 100, so the expected funds show each
 * price. One test runs a billing purchase and a restore against a game server reached through
 * API_URL.
 */
using System;
using Server;
using unibill;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class GarageTests
	{
		/// <summary>
		/// The message the game shows when a purchase fails; tests assert it is present or absent
		/// on screen.
		/// </summary>
		const string Failed = "Transaction failed, please try again later!";

		// Plays to the Welcome sheet (MenuTests.Menu), then into the garage's part sheet.
		static Play Sheet(Play p, string part)
		{
			MenuTests.Menu(p).Do("click Garage", "wait 2.3", "click Garage" + part, "wait 2.3");
			return p;
		}

		static LocalPlayer Local { get { return LocalPlayer.Instance(); } }
		static VehicleProperties Vehicle(int id) { return GameObject.Find("_GameData_").GetComponent<GameDataProperties>().GetVehicle(id); }
		/// <summary>
		/// The preview truck in the garage is found by its clone name and is where previewed parts
		/// appear.
		/// </summary>
		static VehicleInputManager Shown { get { return GameObject.Find("Heavy Truck(Clone)").GetComponent<VehicleInputManager>(); } }

		[Fact]
		public void J11_VehiclesShowPriceAndLockAndAreBoughtAndSelected()
		{
			using (Play p = Sheet(new Play(), "Vehicles"))
			{
				p.Do("click Long-haul Truck");
				// The long-haul truck is locked and shows the jobs and price it needs.
				Assert.Contains("3 jobs, $1500", p.Screen);
				p.Do("click Light Truck");
				Assert.Contains("90", p.Screen);
				PlayerPrefs.SetString("Used_destion_i", "0,4");
				// The buy click must return just "\n", meaning the command was accepted; the light
				// truck costs 90, so funds go from 100 to 10.
				Assert.Equal("\n", p.Do("click VehiclesBuy"));
				Assert.Equal(10, Local.Funds);
				Assert.Equal(2, Local.VehicleID);
				// Buying a vehicle must cut this saved preference from "0,4" down to "0".
				Assert.Equal("0", PlayerPrefs.GetString("Used_destion_i"));
				p.Do("click Heavy Truck", "click VehiclesBack", "wait 2.3");
				// Centring the heavy truck and leaving the sheet selects it as vehicle 3.
				Assert.Equal(3, Local.VehicleID);
				Assert.Contains("Heavy Truck", p.Screen);
				Assert.Contains(LCDEngine.GetMaxPower(Vehicle(3).GetEngine()) + "HP", p.Screen);
			}
		}

		[Fact]
		public void J12_PaintsArePreviewedBoughtAndFittedAndTheBuyIsReported()
		{
			using (Play p = Sheet(new Play(), "Paints"))
			{
				p.Do("click Red");
				Assert.Equal("Red", Shown.PaintRenderers[0].material.name);
				p.Do("click PaintsBuy", "wait 1");
				Assert.Contains("You bought 'Red'", p.Screen);
				Assert.DoesNotContain(Failed, p.Screen);
				Assert.Equal(50, Local.Funds);
				// Red costs 50 and is stored as paint id 201; White, id 0, is fitted again at no
				// cost.
				Assert.Equal(201, Vehicle(3).ActivePaint);
				p.Do("click White");
				Assert.Equal("White", Shown.PaintRenderers[0].material.name);
				Assert.Equal(0, Vehicle(3).ActivePaint);
			}
		}

		[Fact]
		public void J13_WheelsOpenOnTheFittedOneAndArePreviewedBoughtAndFitted()
		{
			using (Play p = Sheet(new Play(), "Wheels"))
			{
				// The fitted wheel is centred when the sheet opens, so its buy button refuses the
				// click.
				Assert.Equal("Not clickable: WheelsBuy\n", p.Do("click WheelsBuy"));
				p.Do("click Alloy Wheels");
				Assert.Equal("Alloy Wheels Front", Shown.FrontWheels[0].sharedMesh.name);
				Assert.Equal(0, Vehicle(3).ActiveWheel);
				p.Do("click WheelsBuy");
				Assert.Equal(40, Local.Funds);
				// Alloy wheels cost 60 (100 to 40) and are stored as wheel id 301.
				Assert.Equal(301, Vehicle(3).ActiveWheel);
				Assert.Contains("Owned", p.Screen);
			}
		}

		[Fact]
		public void J14_EnginesShowTheirValuesAndAreBoughtAndFitted()
		{
			using (Play p = Sheet(new Play(), "Powertrain"))
			{
				p.Do("click Strong Engine");
				Assert.Contains(LCDEngine.GetMaxPower(Vehicle(3).GetEngine(101)) + "HP", p.Screen);
				p.Do("click PowertrainBuy", "wait 1");
				Assert.Contains("You bought 'Strong Engine'", p.Screen);
				Assert.DoesNotContain(Failed, p.Screen);
				// The strong engine costs 90 and is stored as engine id 101.
				Assert.Equal(10, Local.Funds);
				Assert.Equal(101, Vehicle(3).ActiveEngine);
			}
		}

		[Fact]
		public void J15_AccessoriesAreBoughtIntoTheirSlotAndTakenOffAndFittedFree()
		{
			using (Play p = Sheet(new Play(), "Accessories"))
			{
				GameObject lamps = Shown.Accessories[0].Model;
				// The first click buys the part in slot 0 (id 401) for 40; the second takes it off
				// at no cost; the third refits it, also at no cost.
				p.Do("click AccessoriesBuy");
				Assert.Equal(60, Local.Funds);
				Assert.Equal(401, Vehicle(3).GetAccessory(AccessoryType.eSlot0));
				Assert.True(lamps.activeSelf);
				p.Do("click AccessoriesBuy");
				Assert.Equal(0, Vehicle(3).GetAccessory(AccessoryType.eSlot0));
				Assert.Contains("Fit", p.Screen);
				p.Do("click AccessoriesBuy", "click Side Skirts");
				Assert.True(Shown.Accessories[2].Model.activeSelf);
				Assert.True(lamps.activeSelf);
				Assert.Equal(60, Local.Funds);
				Assert.Equal(401, Vehicle(3).GetAccessory(AccessoryType.eSlot0));
			}
		}

		[Fact]
		public void J16_BillingFailsUnpaidAPaidReceiptReachesTheServerAndRestoreAsksIt()
		{
			using (GameServer server = GameServer.Start(0))
			{
				Environment.SetEnvironmentVariable("API_URL", server.Url);
				try
				{
					using (Play p = Sheet(new Play(), "Paints"))
					{
						// Without a receipt the purchase fails; with the test receipt set, the
						// server refuses it with errIAPReceipt and neither the paint nor the funds
						// change.
						p.Do("click Chrome", "click PaintsIAP", "wait 6");
						Assert.Contains(Failed, p.Screen);
						Unibiller.TestReceipt = "receipt";
						p.Do("click PaintsIAP", "wait 12");
						Assert.Contains("errIAPReceipt", p.Screen);
						Assert.False(Vehicle(3).GetPaint(202).Owned);
						Assert.Equal(100, Local.Funds);
						p.Do("click PaintsBack", "wait 2.3", "click GarageBack", "wait 2.3", "click Shop", "wait 2.3");
						// A locally added purchase that the server does not list must be removed
						// by the Shop's restore.
						Local.AddIap("iap.paint.chrome");
						p.Do("click ShopRestore", "wait 1");
						Assert.False(Local.IsIap("iap.paint.chrome"));
					}
				}
				finally
				{
					// Clearing API_URL in finally keeps later tests from reaching a server that
					// has already been disposed.
					Environment.SetEnvironmentVariable("API_URL", null);
				}
			}
		}

		[Fact]
		public void LockedOrUnaffordableItemsCannotBeBought()
		{
			using (Play p = Sheet(new Play(), "Vehicles"))
			{
				p.Do("click Long-haul Truck");
				Assert.Equal("Not clickable: VehiclesBuy\n", p.Do("click VehiclesBuy"));
				p.Do("click VehiclesBack", "wait 2.3", "click GaragePowertrain", "wait 2.3", "click Top Engine");
				// The top engine is locked behind jobs and price, and the unaffordable chrome
				// paint shows how much is needed; funds stay at 100.
				Assert.Contains("1 jobs, $1200", p.Screen);
				Assert.Equal("Not clickable: PowertrainBuy\n", p.Do("click PowertrainBuy"));
				p.Do("click PowertrainBack", "wait 2.3", "click GaragePaints", "wait 2.3", "click Chrome");
				Assert.Equal("Not clickable: PaintsBuy\n", p.Do("click PaintsBuy"));
				Assert.Contains("300 needed", p.Screen);
				Assert.Equal(100, Local.Funds);
			}
		}

		[Fact]
		public void ThePriceIsTakenOnceWhenBoughtNotWhenCentredOrAfterARestart()
		{
			using (Play p = Sheet(new Play(), "Vehicles"))
			{
				p.Do("click Light Truck", "click Heavy Truck", "click Light Truck");
				Assert.Equal(100, Local.Funds);
				p.Do("click VehiclesBuy", "click Heavy Truck", "click Light Truck", "click VehiclesBack", "wait 2.3");
				// Restart keeps the prefs folder, so after it the light truck is still owned and
				// funds are still 10.
				using (Play q = Sheet(p.Restart(), "Vehicles"))
				{
					q.Do("click Heavy Truck", "click Light Truck");
					Assert.Contains("Owned", q.Screen);
					Assert.Equal(10, Local.Funds);
				}
			}
		}
	}
}
