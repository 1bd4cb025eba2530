// The Menu scene, built from MenuGameManager, MenuSheetManager, SheetPathManager, the sheets, the level select and the
// dialogs, with the objects and fields their scripts read; each handler the scene wires to a button has a named button.
using UnityEngine;

namespace Player
{
	public static class MenuScene
	{
		/// <summary>
		/// WelcomeView is where the camera starts; GarageView is where WelcomeToGarage ends and
		/// where both garage sub-paths begin.
		/// </summary>
		static readonly Vector3 WelcomeView = new Vector3(0f, 2f, -10f), GarageView = new Vector3(4f, 2f, -6f);

		public static void Build()
		{
			Camera cam = Make.Add<Camera>("Main Camera", null);
			cam.gameObject.tag = "MainCamera";
			cam.transform.position = WelcomeView;
			Transform eye = cam.transform;

			GameObject gm = Make.Object("_GameManager_", null);
			MenuGameManager game = gm.AddComponent<MenuGameManager>();
			gm.AddComponent<APIManager>().Offset = Host.ApiOffset;
			AudioSource music = gm.AddComponent<AudioSource>();
			TweenVolume fade = gm.AddComponent<TweenVolume>();
			// The game data prefab is built once here for the menu.
			game.GameDataPrefab = GameData.Prefab();

			SheetPathManager paths = Make.Add<SheetPathManager>("CameraPaths", null);
			Transform pt = paths.transform;
			// Every path moves the same eye, the main camera's transform, from its start point to
			// its end point.
			paths.WelcomeToGaragePath = Path("WelcomeToGarage", pt, eye, WelcomeView, GarageView);
			paths.WelcomeToShopPath = Path("WelcomeToShop", pt, eye, WelcomeView, new Vector3(-4f, 2f, -6f));
			paths.welcomeToProfilePath = Path("WelcomeToProfile", pt, eye, WelcomeView, new Vector3(-2f, 3f, -4f));
			paths.WelcomeToOptionsPath = Path("WelcomeToOptions", pt, eye, WelcomeView, new Vector3(0f, 4f, -10f));
			paths.GarageToWheelsPath = Path("GarageToWheels", pt, eye, GarageView, new Vector3(6f, 1f, -4f));
			paths.GarageToAcessoriesPath = Path("GarageToAccessories", pt, eye, GarageView, new Vector3(4f, 3f, -3f));

			Transform ui = Make.Add<UIPanel>("UI Root", null).transform;
			// Scales 720 UI units to 2 world units; a widget at y 300 sits about 0.83 world units
			// up.
			ui.localScale = Vector3.one * (2f / 720f);
			MenuSheetManager manager = Make.Add<MenuSheetManager>("SheetManager", ui);
			// Both overlays go from alpha 1 to 0.
			manager.Overlay = Make.Fader("Overlay", ui, 1f, 0f);
			manager.BlackOverlay = Make.Fader("BlackOverlay", ui, 1f, 0f);
			manager.Notification = Make.Notification(ui);
			game.SheetManager = manager;
			game.Sheets = Make.Object("Sheets", manager.transform);

			Transform spawn = Make.Object("VehicleSpawn", null).transform;
			// The spawn shares GarageView's x of 4 and sits 6 units ahead of it on z.
			spawn.position = new Vector3(4f, 0f, 0f);
			Sheets(game, paths, spawn, music, fade, ui);
		}

		static void Sheets(MenuGameManager game, SheetPathManager paths, Transform spawn, AudioSource music, TweenVolume fade, Transform ui)
		{
			Transform all = game.Sheets.transform;
			WelcomeSheet welcome = CtsSheet<WelcomeSheet>("Welcome", all);
			GarageSheet garage = CtsSheet<GarageSheet>("Garage", all);
			game.WelcomeSheet = welcome;
			game.GarageSheet = garage;

			Transform v = View(welcome);
			welcome.FuelLevel = Make.Text("WelcomeFuel", v);
			// Button names are what Host.Click finds; each button calls the handler given with it.
			welcome.FuelBtn = Make.Button("Fuel", v, welcome.OnBuyFuel);
			Make.Button("Garage", v, welcome.OnGarage);
			Make.Button("Shop", v, welcome.OnShop);
			Make.Button("Options", v, welcome.OnOptions);
			Make.Button("Company", v, welcome.OnProfileChange);
			Make.Button("Exit", v, welcome.OnExitGame);
			Make.Button("Start", v, welcome.OnStartGame);
			Make.Button("AddFunds", v, welcome.OnAddFundsBtn);
			welcome.GarageAnim_ = paths.WelcomeToGaragePath;
			welcome.ShopAnim_ = paths.WelcomeToShopPath;
			welcome.ProfileAnim_ = paths.welcomeToProfilePath;
			welcome.Garage = garage;
			// The level select sits inside the Welcome view.
			Levels(welcome, v);

			v = View(garage);
			LCDVehicle lcd = Make.Add<LCDVehicle>("GarageLCD", v);
			Transform lt = lcd.transform;
			lcd.VehicleName = Make.Text("LcdVehicle", lt);
			lcd.EnginePower = Make.Text("LcdPower", lt);
			lcd.Property1 = Make.Text("LcdTorque", lt);
			lcd.Property2 = Make.Text("LcdGears", lt);
			lcd.Property3 = Make.Text("LcdJobs", lt);
			lcd.Mileage = Make.Text("LcdMileage", lt);
			garage.LCD = lcd;
			garage.VehicleSpawnLocation = spawn;
			garage.ToWheelsAnim_ = paths.GarageToWheelsPath;
			garage.ToAccessoriesAnim_ = paths.GarageToAcessoriesPath;
			garage.PrevSheet = welcome;
			// Garage goes back with the same path object the Welcome sheet uses to reach it.
			garage.PrevAnim_ = paths.WelcomeToGaragePath;
			Make.Button("GarageVehicles", v, garage.OnVehicles);
			Make.Button("GaragePowertrain", v, garage.OnPowertrain);
			Make.Button("GarageWheels", v, garage.OnWheels);
			Make.Button("GaragePaints", v, garage.OnPaints);
			Make.Button("GarageAccessories", v, garage.OnAccessories);
			Make.Button("GarageBack", v, garage.OnPrevButton);
			GarageParts(garage, all, paths);

			ShopSheet shop = CtsSheet<ShopSheet>("Shop", all);
			v = View(shop);
			// Grid also fills shop.CoC through the out parameter.
			shop.Grid = Grid(v, "Shop", out shop.CoC);
			shop.IAPParent = Make.Object("ShopProducts", v).transform;
			shop.BuyIAP = Make.Button("ShopBuy", v, shop.OnPurchase).gameObject;
			Make.Button("ShopRestore", v, shop.OnRestorePurchases);
			Make.Button("ShopBack", v, shop.OnPrevButton);
			shop.PrevSheet = welcome;
			shop.PrevAnim_ = paths.WelcomeToShopPath;
			welcome.ShopSheet = shop;

			OptionsSheet options = Sheet<OptionsSheet>("Options", all);
			v = View(options);
			options.Music = Slider("OptMusic", v, options.OnMusicVolumeChanged);
			options.SoundFx = Slider("OptSound", v, options.OnSoundFXVolumeChanged);
			// Groups 1 to 3 keep each set of options apart. The prefix "Opt" keeps names such as
			// OptTilt distinct from the Controls sheet's CtlTilt.
			options.PlayerInput = Toggles(v, "Opt", 1, options.OnPlayerInputChanged, "Tilt", "Buttons", "Wheel");
			options.Quality = Toggles(v, "Opt", 2, options.OnGameQualityChanged, "High quality", "Low quality");
			options.Gearbox = Toggles(v, "Opt", 3, options.OnGearboxChanged, "Automatic", "Semi-automatic", "Manual");
			// Group 0 and a single text; only that toggle is kept.
			options.Traffic = Toggles(v, "Opt", 0, options.OnTrafficChanged, "Traffic off")[0];
			options.Development = Make.Object("Development", v);
			options.SelectedColor = Color.green;
			options.DeSelectedColor = Color.white;
			options.PrevSheet = welcome;
			options.PrevAnim_ = paths.WelcomeToOptionsPath;
			Make.Button("OptionsBack", v, options.OnPrevButton);
			welcome.OptionsSheet = options;

			ProfileSheet company = Sheet<ProfileSheet>("Profile", all);
			v = View(company);
			company.ProfileName = Make.Add<UIInput>("CompanyName", v);
			// The input's label is its own child, named CompanyNameText.
			company.ProfileName.label = Make.Text("CompanyNameText", company.ProfileName.transform);
			company.Password = Make.Add<UIInput>("CompanyPassword", v);
			company.SaveBtn = Make.Button("CompanySave", v, company.OnSaveButton);
			Make.Button("CompanyBack", v, company.OnPrevButton);
			company.Garage = garage;
			company.MenuMusic = music;
			company.PrevSheet = welcome;
			company.PrevAnim_ = paths.welcomeToProfilePath;
			welcome.ProfileSheet = company;

			// Loading and exit sheets get a view but no buttons; both fade the menu through the
			// same TweenVolume.
			LoadLevelSheet load = Sheet<LoadLevelSheet>("LoadLevel", all);
			load.MenuVolume = fade;
			welcome.Loadlevel = load;
			ExitGameSheet exit = Sheet<ExitGameSheet>("ExitGame", all);
			exit.MenuVolume = fade;
			welcome.ExitGame = exit;

			ControlsSheet controls = Sheet<ControlsSheet>("Controls", all);
			v = View(controls);
			controls.PlayerInput = Toggles(v, "Ctl", 4, controls.OnPlayerInputChanged, "Tilt", "Buttons", "Wheel");
			controls.Gearbox = Toggles(v, "Ctl", 5, controls.OnGearboxChanged, "Automatic", "Semi-automatic", "Manual");
			controls.SteeringLbl = Make.Text("ControlsSteering", v);
			controls.GearboxLbl = Make.Text("ControlsGearbox", v);
			controls.SelectedColor = Color.green;
			controls.DeSelectedColor = Color.white;
			controls.Loadlevel = load;
			Make.Button("ControlsNext", v, controls.OnNextButton);
			welcome.Controls = controls;

			SelectSaveSheet select = Sheet<SelectSaveSheet>("SelectSave", all);
			select.NextSheet = welcome;
			select.PrevSheet = welcome;
			// Both calls return the same view object, Objs[0], so both buttons share it.
			Make.Button("SelectSaveLoad", View(select), select.OnNextButton);
			Make.Button("SelectSaveKeep", View(select), select.OnPrevButton);

			Dialogs(welcome, ui);
		}

		static void GarageParts(GarageSheet garage, Transform all, SheetPathManager paths)
		{
			// One item template, made into a prefab, is shared by all five garage shelves.
			GameObject item = Make.Object("MenuItem", null);
			item.AddComponent<Tag>();
			item.AddComponent<BoxCollider>();
			item.AddComponent<UICenterOnClick>();
			Make.Text("MenuItemName", item.transform);
			Engine.MakePrefab(item);

			VehiclesSheet vehicles = CtsSheet<VehiclesSheet>("Vehicles", all);
			Parts f = Shelf(vehicles, "Vehicles", vehicles.OnBuySellButton, vehicles.OnBuyIAP, vehicles.OnPrevButton);
			vehicles.Grid = f.Grid;
			vehicles.CoC = f.CoC;
			vehicles.ItemPrice = f.Price;
			vehicles.BuySellBtn = f.Buy;
			vehicles.VehicleMenuItemPrefab = item;
			vehicles.CenteredColor = Color.yellow;
			vehicles.DefaultColor = Color.white;
			vehicles.Garage = garage;
			garage.VehiclesSheet = vehicles;

			PowertrainSheet engines = CtsSheet<PowertrainSheet>("Powertrain", all);
			f = Shelf(engines, "Powertrain", engines.OnBuySellButton, engines.OnBuyIAP, engines.OnPrevButton);
			engines.Grid = f.Grid;
			engines.CoC = f.CoC;
			engines.ItemPrice = f.Price;
			engines.BuySellBtn = f.Buy;
			engines.MenuItemPrefab = item;
			engines.CenteredColor = Color.yellow;
			engines.DefaultColor = Color.white;
			engines.Garage = garage;
			LCDEngine lcd = Make.Add<LCDEngine>("EngineLCD", View(engines));
			Transform lt = lcd.transform;
			lcd.Name = Make.Text("LcdEngine", lt);
			lcd.Power = Make.Text("LcdEnginePower", lt);
			lcd.Torque = Make.Text("LcdEngineTorque", lt);
			lcd.ShiftTime = Make.Text("LcdShiftTime", lt);
			lcd.FuelConsumption = Make.Text("LcdConsumption", lt);
			lcd.TankSize = Make.Text("LcdTank", lt);
			engines.Engine = lcd;
			garage.PowerTrain = engines;

			WheelsSheet wheels = CtsSheet<WheelsSheet>("Wheels", all);
			f = Shelf(wheels, "Wheels", wheels.OnBuySellButton, wheels.OnBuyIAP, wheels.OnPrevButton);
			wheels.Grid = f.Grid;
			wheels.CoC = f.CoC;
			wheels.ItemPrice = f.Price;
			wheels.BuySellBtn = f.Buy;
			wheels.MenuItemPrefab = item;
			wheels.CenteredColor = Color.yellow;
			wheels.DefaultColor = Color.white;
			wheels.Garage = garage;
			// Only Wheels and Accessories get a PrevAnim_; the other shelves get none.
			wheels.PrevAnim_ = paths.GarageToWheelsPath;
			garage.Wheels = wheels;

			PaintsSheet paints = CtsSheet<PaintsSheet>("Paints", all);
			f = Shelf(paints, "Paints", paints.OnBuySellButton, paints.OnBuyIAP, paints.OnPrevButton);
			paints.Grid = f.Grid;
			paints.CoC = f.CoC;
			paints.ItemPrice = f.Price;
			paints.BuySellBtn = f.Buy;
			paints.MenuItemPrefab = item;
			paints.CenteredColor = Color.yellow;
			paints.DefaultColor = Color.white;
			paints.Garage = garage;
			garage.Paints = paints;

			AccessoriesSheet parts = CtsSheet<AccessoriesSheet>("Accessories", all);
			f = Shelf(parts, "Accessories", parts.OnBuySellButton, parts.OnBuyIAP, parts.OnPrevButton);
			parts.Grid = f.Grid;
			parts.CoC = f.CoC;
			parts.ItemPrice = f.Price;
			parts.BuySellBtn = f.Buy;
			parts.MenuItemPrefab = item;
			parts.CenteredColor = Color.yellow;
			parts.DefaultColor = Color.white;
			parts.PrevAnim_ = paths.GarageToAcessoriesPath;
			garage.Accessories = parts;

			// Every shelf goes back to the garage.
			foreach (CTSMenuSheet s in new CTSMenuSheet[] { vehicles, engines, wheels, paints, parts })
				s.PrevSheet = garage;
		}

		// The level select on the Welcome sheet: 30 level items on pages of ten, only those played up to unlocked.
		static void Levels(WelcomeSheet welcome, Transform parent)
		{
			LevelControl levels = Make.Add<LevelControl>("LevelSelect", parent);
			levels.welcomesheet_ = welcome;
			levels.levelMenu = Make.Object("LevelMenu", levels.transform);
			Make.Button("Levels", parent, levels.OpenLevelMenu);
			Transform m = levels.levelMenu.transform;
			LevelMove move = levels.levelMenu.AddComponent<LevelMove>();
			move.LeftBtn = Make.Button("LevelsLeft", m, move.OnLeftButtonClick);
			move.RightBtn = Make.Button("LevelsRight", m, move.OnRightButtonClick);
			Make.Button("LevelsClose", m, levels.CloseLevelMenu);
			move.scrollView = Make.Add<TweenPosition>("LevelPages", m);
			move.scrollView.duration = 0.5f;
			move.scrollView.enabled = false;
			// Thirty slots, one per level item made below.
			levels.Level = new GameObject[30];
			for (int i = 0; i < 30; i++)
			{
				GameObject item = Make.Object("Level", move.scrollView.transform);
				// Page i / 10 is offset by 1280 and column i % 10 by 120, centred by -540. Item 0
				// sits at -540, item 9 at 540, item 10 at 740, and item 29 at 3100.
				item.transform.localPosition = new Vector3(1280f * (i / 10) + 120f * (i % 10) - 540f, 0f, 0f);
				item.AddComponent<BoxCollider>();
				item.AddComponent<LockItem>();
				// The label shows the 1-based level number.
				Make.Label("LevelNum", item.transform, (i + 1).ToString());
				Make.Object("Lock", item.transform);
				levels.Level[i] = item;
			}
		}

		static void Dialogs(WelcomeSheet welcome, Transform ui)
		{
			Make.MessageBox(ui);

			BuyFuelUI fuel = Make.BuyFuel(ui);
			fuel.welcomesheet_ = welcome;
			welcome.BuyFuel = fuel;

			RateUI rate = Make.Dialog<RateUI>("Rate", ui);
			rate.Description = Make.Text("RateText", rate.transform);
			Make.Button("RateOk", rate.transform, rate.OnOk);
			Make.Button("RateCancel", rate.transform, rate.OnCancel);
			welcome.Rate = rate;
		}

		/// <summary>
		/// Carries back the four Shelf results that each sheet type stores in its own fields.
		/// </summary>
		sealed class Parts
		{
			public UIGrid Grid;
			public UICenterOnChild CoC;
			public UILabel Price;
			public UIButton Buy;
		}

		// The carousel of a garage part sheet with its price, buy, in-app and back buttons and locked note.
		static Parts Shelf(CTSMenuSheet s, string name, EventDelegate.Callback buy, EventDelegate.Callback iap, EventDelegate.Callback back)
		{
			Transform v = View(s);
			Parts p = new Parts();
			p.Grid = Grid(v, name, out p.CoC);
			p.Price = Make.Text(name + "Price", v);
			p.Buy = Make.Button(name + "Buy", v, buy);
			Make.Text(name + "BuyText", p.Buy.transform);
			// BuyIAP and Locked are CTSMenuSheet fields, so Shelf sets them directly.
			s.BuyIAP = Make.Button(name + "IAP", v, iap).gameObject;
			s.Locked = Make.Object(name + "Locked", v);
			// The WidgetHelper lists the locked note's text as its only widget.
			s.Locked.AddComponent<WidgetHelper>().Widgets = new UIWidget[] { Make.Text(name + "LockedText", s.Locked.transform) };
			Make.Button(name + "Back", v, back);
			return p;
		}

		static UIGrid Grid(Transform parent, string name, out UICenterOnChild coc)
		{
			// A panel with a scroll view that holds the grid.
			GameObject list = Make.Add<UIPanel>(name + "List", parent).gameObject;
			list.AddComponent<UIScrollView>();
			UIGrid grid = Make.Add<UIGrid>(name + "Grid", list.transform);
			coc = grid.gameObject.AddComponent<UICenterOnChild>();
			return grid;
		}

		static CameraPathBezierAnimator Path(string name, Transform parent, Transform eye, Vector3 from, Vector3 to)
		{
			CameraPathBezierAnimator p = Make.Add<CameraPathBezierAnimator>(name, parent);
			p.animationObject = eye;
			p.startPosition = from;
			p.endPosition = to;
			return p;
		}


		static T Sheet<T>(string name, Transform parent) where T : MenuSheet
		{
			T s = Make.Add<T>(name + "Sheet", parent);
			// Every sheet gets exactly one view object, and View reads it back from Objs[0].
			s.Objs = new[] { Make.Object(name + "View", s.transform) };
			return s;
		}

		static Transform View(MenuSheet s) { return s.Objs[0].transform; }

		static T CtsSheet<T>(string name, Transform parent) where T : CTSMenuSheet
		{
			T s = Sheet<T>(name, parent);
			// Each CTS sheet shows funds on a label in its view.
			s.Funds = Make.Label(name + "Funds", View(s), string.Empty);
			return s;
		}

		// Toggles of one group; each carries the Tag (value, text) and WidgetHelper (its label) the sheets read.
		static UIToggle[] Toggles(Transform parent, string prefix, int group, EventDelegate.Callback onChange, params string[] texts)
		{
			UIToggle[] list = new UIToggle[texts.Length];
			for (int i = 0; i < texts.Length; i++)
			{
				// Named after the first word with hyphens removed: "Semi-automatic" becomes
				// OptSemiautomatic, and "High quality" becomes OptHigh.
				UILabel l = Make.Label(prefix + texts[i].Split(' ')[0].Replace("-", string.Empty), parent, texts[i]);
				GameObject go = l.gameObject;
				go.AddComponent<BoxCollider>();
				Tag tag = go.AddComponent<Tag>();
				// IntValue is the toggle's index in texts, and StringValue is its text.
				tag.IntValue = i;
				tag.StringValue = texts[i];
				go.AddComponent<WidgetHelper>().Widgets = new UIWidget[] { l };
				list[i] = go.AddComponent<UIToggle>();
				list[i].group = group;
				// Each toggle in the group calls the same handler when it changes.
				list[i].onChange.Add(new EventDelegate(onChange));
			}
			return list;
		}

		static UISlider Slider(string name, Transform parent, EventDelegate.Callback onChange)
		{
			UISlider s = Make.Add<UISlider>(name, parent);
			s.onChange.Add(new EventDelegate(onChange));
			return s;
		}
	}
}
