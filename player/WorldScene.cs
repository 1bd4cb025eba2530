// The IW_World scene, built from CTSGameManager (with its APIManager and PerformanceStats), IWManager, IWMinimap,
// SheetPathManager, GameSceneMgr, the main camera's three views, the player inputs, the HUD (GameMenuHelper) with its
// dialogs, the overlay and the messages, with the objects and fields their scripts read.
using UnityEngine;

namespace Player
{
	/// <summary>
	/// Builds the world scene in code. Build is the only public method, and each private helper
	/// makes one part of the scene or HUD and either returns it or fills a field of the manager it
	/// belongs to.
	/// </summary>
	public static class WorldScene
	{
		/// <summary>
		/// The traffic level name that Build hands to CTSGameManager.TrafficLevel.
		/// </summary>
		public const string TrafficLevel = "IW_Traffic";

		// SheetPathManager comes first and IWManager before IWMinimap: the first Start sets the instance whose table
		// IWManager's Start fills, and IWMinimap's first Update reads the map IWManager's Start loads.
		public static void Build()
		{
			// The SheetPathManager sits at the scene root, and its DestinationCells list is
			// replaced with the cells from WorldCells.
			Make.Add<SheetPathManager>("Destinations", null).DestinationCells = WorldCells.Destinations();
			Scenery();
			// The IWManager gets all of its prefab tables before TrafficScene.Pedestrians receives
			// it.
			IWManager iw = Make.Add<IWManager>("IW", null);
			iw.LoadMap = true;
			iw.CellPrefabs = WorldCells.Cells();
			iw.Assets = WorldCells.Assets();
			iw.DirectionPrefabs = WorldCells.Arrows();
			TrafficScene.Pedestrians(iw);

			Transform ui = Make.Add<UIPanel>("UI Root", null).transform;
			// This maps the UI's units onto world space at 2/720 per unit, so a layout 720 units
			// tall spans 2 world units and a 360-unit element spans 1.
			ui.localScale = Vector3.one * (2f / 720f);
			// The minimap is made after the UI root exists because its panel is parented under ui.
			Minimap(ui);

			GameObject gm = Make.Object("_GameManager_", null);
			CTSGameManager game = gm.AddComponent<CTSGameManager>();
			// APIManager puts Offset in front of the path, request count and body when it hashes
			// the Dux-Sign header, so every request this scene sends is signed with
			// Host.ApiOffset.
			gm.AddComponent<APIManager>().Offset = Host.ApiOffset;
			// CTSGameManager, APIManager and PerformanceStats all share the one _GameManager_
			// object, and the stats text hangs under the UI root.
			gm.AddComponent<PerformanceStats>().StatsLabel = Make.Text("Stats", ui);
			game.GameDataPrefab = GameData.Prefab();
			game.LightCargoPrefab = GameData.LightCargoPrefab();
			game.LocalTestVehicle = 3;	// driven when the world is loaded without the menu
			game.Night = true;			// headlamps on and the headlights button shown
			game.TrafficLevel = TrafficLevel;
			game.MainCamera = MainCamera();
			game.Notification = Make.Notification(ui);
			// The order must match InputMode (eTilt 0, eButtons 1, eWheel 2), because that enum
			// indexes this array.
			game.PlayerInput = new PlayerInput[] { Tilt(ui), Buttons(ui), Wheel(ui) };
			Hud(ui);
			Overlay(ui);
			Make.MessageBox(ui);
			// Dressing.World runs last, so it receives both managers with every field above
			// already set.
			Dressing.World(iw, game);
		}

		static void Scenery()
		{
			GameSceneMgr scene = Make.Add<GameSceneMgr>("Scenery", null);
			scene.SkyBoxes = new[] { Make.Mat("SkyDefault", null), Make.Mat("SkyDesert", null), Make.Mat("SkySnow", null) };
			// This makes thirty holders, where index i is named Level(i + 1), giving Level1 to
			// Level30; each is a child of the Scenery object and starts inactive.
			scene.levels = new GameObject[30];
			for (int i = 0; i < scene.levels.Length; i++)
			{
				scene.levels[i] = Make.Object("Level" + (i + 1), scene.transform);
				scene.levels[i].SetActive(false);
			}
		}

		/// <summary>
		/// The minimap camera is a child of the minimap object and the sun light sits at the root.
		/// The tile parent and the arrow both sit under the minimap panel, which sits under the UI
		/// root.
		/// </summary>
		static void Minimap(Transform ui)
		{
			IWMinimap map = Make.Add<IWMinimap>("Minimap", null);
			map._cam = Make.Add<Camera>("MinimapCamera", map.transform);
			map.MinimapCellPrefab = WorldCells.MinimapTile();
			map.SunLight = Make.Add<Light>("Sun", null);
			map.MinimapPanel = Make.Add<UIPanel>("MinimapPanel", ui);
			map.MinimapParent = Make.Object("MinimapTiles", map.MinimapPanel.transform).transform;
			map.MinimapArrow = Make.Object("MinimapArrow", map.MinimapPanel.transform);
		}

		// Cab view (CameraFreeView with the TweenTransform it slides to the side window with), top view and chase view;
		// the vehicle switches them on.
		static Camera MainCamera()
		{
			Camera cam = Make.Add<Camera>("Main Camera", null);
			GameObject go = cam.gameObject;
			// The MainCamera tag is what lets Unity's Camera.main return this camera.
			go.tag = "MainCamera";
			// All four camera behaviours start disabled, so none of them moves the camera until
			// one is switched on.
			go.AddComponent<TweenTransform>().enabled = false;
			go.AddComponent<CameraFreeView>().enabled = false;
			CameraTopFollow top = go.AddComponent<CameraTopFollow>();
			top.MoveAmount = 5f;
			top.ZoomAmount = 10f;
			top.enabled = false;
			go.AddComponent<CameraSmoothFollow>().enabled = false;
			return cam;
		}

		// The controls every input scheme has: turn signals, horn, and the gear controls of each gearbox (none for
		// automatic, drive and reverse for semi-automatic, five gears and reverse for the clutch).
		static T Controls<T>(string name, Transform ui) where T : PlayerInput
		{
			T input = Make.Add<T>(name, ui);
			Transform t = input.transform;
			input.DirLeft = Sprite(Make.Button("DirLeft", t, input.OnDirLeft));
			input.DirRight = Sprite(Make.Button("DirRight", t, input.OnDirRight));
			input.Horn = Pedal("Horn", t);
			// Each gearbox group is its own object, so showing one group shows only that gearbox's
			// controls.
			Transform semi = Make.Object("SemiAutomatic", t).transform;
			input.SemiautoDrive = Gear("Drive", semi, "D", input.OnDrive);
			input.SemiautoReverse = Gear("Reverse", semi, "R", input.OnReverse);
			Transform clutch = Make.Object("Clutch", t).transform;
			// Indices 0 to 4 hold gears 1 to 5, labelled "1" to "5", and index 5 holds reverse,
			// labelled "R". All six call OnGear. GearR's Tag is the only one set here, to -1.
			input.Gears = new GameObject[6];
			for (int i = 0; i < 5; i++) input.Gears[i] = Gear("Gear" + (i + 1), clutch, (i + 1).ToString(), input.OnGear);
			input.Gears[5] = Gear("GearR", clutch, "R", input.OnGear);
			input.Gears[5].GetComponent<Tag>().IntValue = -1;
			// The order is Automatic, SemiAutomatic, Clutch, the same as GearboxType's 0, 1 and 2.
			// The Automatic group is an empty object with no controls.
			input.Gearboxes = new[] { Make.Object("Automatic", t), semi.gameObject, clutch.gameObject };
			return input;
		}

		static PlayerInput Tilt(Transform ui)
		{
			// The tilt scheme adds only accelerator and brake controls to the shared set.
			TiltPlayerInput input = Controls<TiltPlayerInput>("TiltInput", ui);
			input.AccelObject = Pedal("Accel", input.transform);
			input.BrakeObject = Pedal("Brake", input.transform);
			return input;
		}

		static PlayerInput Buttons(Transform ui)
		{
			ButtonPlayerInput input = Controls<ButtonPlayerInput>("ButtonInput", ui);
			input.AccelObject = Pedal("Accel", input.transform);
			input.BrakeObject = Pedal("Brake", input.transform);
			// The button scheme adds separate steer-left and steer-right controls on top of the
			// pedals.
			input.SteerLeftObject = Pedal("SteerLeft", input.transform);
			input.SteerRightObject = Pedal("SteerRight", input.transform);
			return input;
		}

		static PlayerInput Wheel(Transform ui)
		{
			WheelPlayerInput input = Controls<WheelPlayerInput>("WheelInput", ui);
			input.AccelObject = Pedal("Accel", input.transform);
			input.BrakeObject = Pedal("Brake", input.transform);
			input.WheelObject = Pedal("Wheel", input.transform);
			// This is in the UI root's units, so with the 2/720 scale it lies about 1.11 world
			// units left of and 0.56 below the scheme's origin.
			input.WheelObject.transform.localPosition = new Vector3(-400f, -200f, 0f);
			return input;
		}

		// A control the input scheme listens to for presses.
		static GameObject Pedal(string name, Transform parent)
		{
			return Make.Add<UISprite>(name, parent).gameObject;
		}

		/// <summary>
		/// Makes a gear button whose child label shows text. The Tag added here is what Controls
		/// later sets to -1 for reverse.
		/// </summary>
		static GameObject Gear(string name, Transform parent, string text, EventDelegate.Callback onClick)
		{
			UIButton b = Make.Button(name, parent, onClick);
			Make.Label(name + "Text", b.transform, text);
			b.gameObject.AddComponent<Tag>();
			return b.gameObject;
		}

		/// <summary>
		/// Most HUD buttons are made here with no click callback. Trailer, FuelStation,
		/// RouteDistance and the quit dialog all start inactive.
		/// </summary>
		static void Hud(Transform ui)
		{
			GameMenuHelper hud = Make.Add<GameMenuHelper>("HUD", ui);
			Transform h = hud.transform;
			hud.ExitButton = Make.Button("Exit", h, null);
			hud.DriverCamera = Make.Button("Camera", Make.Object("CameraGroup", h).transform, null);
			hud.CameraName = Make.Text("CameraName", hud.DriverCamera.transform);
			hud.Headlights = Make.Button("Headlights", h, null);
			hud.GPS = Make.Button("GPS", h, null);
			hud.CruiseControl = Make.Button("Cruise", h, null);
			hud.DevCompleteMission = Make.Button("DevComplete", h, null);
			hud.Trailer = Make.Button("Trailer", h, null);
			// Objects[0] is the attach child and Objects[1] the detach child of the trailer
			// button.
			hud.Trailer.gameObject.AddComponent<WidgetHelper>().Objects = new[] {
				Make.Object("TrailerAttach", hud.Trailer.transform), Make.Object("TrailerDetach", hud.Trailer.transform) };
			hud.Trailer.gameObject.SetActive(false);
			hud.FuelBtn = Make.Button("FuelStation", h, null);
			hud.FuelBtn.gameObject.SetActive(false);
			hud.Debug = Make.Text("Debug", h);
			hud.RouteDistance = Make.Text("RouteDistance", h);
			hud.RouteDistance.gameObject.SetActive(false);
			hud.Funds = Make.Text("Funds", h);
			// The funds label carries a disabled TweenScale, the same pattern Counter uses for the
			// reward figures.
			hud.Funds.gameObject.AddComponent<TweenScale>().enabled = false;

			hud.QuitConfirm = Make.Object("QuitConfirm", h);
			Transform q = hud.QuitConfirm.transform;
			Make.Label("QuitTitle", q, "Quit to the menu?");
			hud.QuitYes = Make.Button("QuitYes", q, null);
			hud.QuitNo = Make.Button("QuitNo", q, null);
			hud.QuitApp = Make.Button("QuitApp", q, null);
			// The Help button is a child of the quit dialog, so it is only visible while that
			// dialog is.
			hud.HelpButton = Make.Button("Help", q, null);
			hud.QuitConfirm.SetActive(false);

			hud.JobDest = JobDestinations(h);
			hud.BuyFuel = Make.BuyFuel(h);
			hud.SimpleGPS = Gps(h);
			hud.Help = Help(h);
			hud.Reward = Reward(h);
		}

		/// <summary>
		/// Makes the job dialog: a description and a weight label with red and yellow colours, a
		/// scrolling grid, a cache parent, and take and cancel buttons. Its row template is turned
		/// into DestinationPrefab.
		/// </summary>
		static JobDestinationUI JobDestinations(Transform parent)
		{
			JobDestinationUI jd = Make.Dialog<JobDestinationUI>("JobDestinations", parent);
			Transform d = jd.transform;
			jd.Description = Make.Text("JobDescription", d);
			jd.Weight = Make.Text("JobWeight", d);
			jd.HeavyColor = Color.red;
			jd.MediumColor = Color.yellow;
			GameObject list = Make.Add<UIPanel>("DestinationList", d).gameObject;
			list.AddComponent<UIScrollView>();
			jd.Grid = Make.Add<UIGrid>("DestinationGrid", list.transform);
			jd.CacheParent = Make.Object("DestinationCache", d).transform;
			Make.Button("TakeJob", d, jd.OnTakeJob);
			Make.Button("CancelJob", d, jd.OnCancelJob);

			// The row is built at the scene root and then passed to Engine.MakePrefab as the
			// template for destination entries.
			GameObject row = Make.Object("Destination", null);
			row.AddComponent<BoxCollider>();
			row.AddComponent<Tag>();
			// NGUI treats toggles that share a non-zero group as one radio set, so only one
			// destination row can be on at a time.
			row.AddComponent<UIToggle>().group = 7;
			Transform r = row.transform;
			// The widget order is icon 0, name 1, distance 2 and reward 3.
			row.AddComponent<WidgetHelper>().Widgets = new UIWidget[] {
				Make.Add<UISprite>("DestinationIcon", r), Make.Text("DestinationName", r), Make.Text("DestinationDistance", r), Make.Text("DestinationReward", r) };
			Make.Object("Highlight", r).SetActive(false);
			jd.DestinationPrefab = Engine.MakePrefab(row);
			return jd;
		}

		static SimpleGPSUI Gps(Transform parent)
		{
			SimpleGPSUI gps = Make.Dialog<SimpleGPSUI>("GPSDialog", parent);
			Transform d = gps.transform;
			// The two pickup targets are children of the GPSPickups object and share OnNavigatePU,
			// so NoJobBtn shows or hides both together.
			gps.NoJobBtn = Make.Object("GPSPickups", d);
			gps.PUs = new[] { Target("GPSPickup1", gps.NoJobBtn.transform, gps.OnNavigatePU),
				Target("GPSPickup2", gps.NoJobBtn.transform, gps.OnNavigatePU) };
			gps.HasJobBtn = Target("GPSJob", d, gps.OnNavigateJob).gameObject;
			Make.Button("GPSFuel", d, gps.OnNavigateFuel);
			Make.Button("GPSCancel", d, gps.OnCancel);
			return gps;
		}

		// A GPS choice: a button with its company icon and text.
		static WidgetHelper Target(string name, Transform parent, EventDelegate.Callback onClick)
		{
			UIButton b = Make.Button(name, parent, onClick);
			b.gameObject.AddComponent<Tag>();
			WidgetHelper wh = b.gameObject.AddComponent<WidgetHelper>();
			wh.Widgets = new UIWidget[] { Make.Add<UISprite>(name + "Icon", b.transform), Make.Text(name + "Text", b.transform) };
			return wh;
		}

		static HelpUI Help(Transform parent)
		{
			HelpUI help = Make.Dialog<HelpUI>("HelpDialog", parent);
			Transform d = help.transform;
			// The pay label sits on a plain button, while the ad button first gets a sprite
			// through Sprite.
			help.PayLbl = Make.Text("HelpPayText", Make.Button("HelpPay", d, help.OnBuyMoney).transform);
			help.AdLbl = Make.Text("HelpAdText", Sprite(Make.Button("HelpAd", d, help.OnBuyAds)).transform);
			Make.Button("HelpCancel", d, help.OnBuyCancel);
			return help;
		}

		static RewardUI Reward(Transform parent)
		{
			RewardUI reward = Make.Dialog<RewardUI>("RewardDialog", parent);
			Transform d = reward.transform;
			// Of the three counters, only the money one shows a sign.
			reward.Reward = Counter("RewardMoney", d);
			reward.Reward.ShowSign = true;
			reward.Mileage = Counter("RewardMileage", d);
			reward.Fuel = Counter("RewardFuel", d);
			reward.AdLbl = Make.Text("RewardBonusText", Sprite(Make.Button("RewardBonus", d, reward.OnBonus)).transform);
			Make.Button("RewardOk", d, reward.OnOk);
			return reward;
		}

		/// <summary>
		/// Makes a label with a disabled TweenScale and a ProgressScroller on the same object, and
		/// returns the scroller.
		/// </summary>
		static ProgressScroller Counter(string name, Transform parent)
		{
			UILabel l = Make.Text(name, parent);
			l.gameObject.AddComponent<TweenScale>().enabled = false;
			return l.gameObject.AddComponent<ProgressScroller>();
		}

		// The black overlay the game fades the screen through.
		static void Overlay(Transform ui)
		{
			OverlayManager overlay = Make.Add<OverlayManager>("Overlay", ui);
			// The alpha goes from 1 (black) to 0 (clear) over 0.5 seconds, and the tween starts
			// disabled.
			overlay.Overlay = Make.Add<UISprite>("Black", overlay.transform).gameObject.AddComponent<TweenAlpha>();
			overlay.Overlay.from = 1f;
			overlay.Overlay.to = 0f;
			overlay.Overlay.duration = 0.5f;
			overlay.Overlay.enabled = false;
		}

		// Gives a button the widget its label's parent lookups and its colour need.
		static GameObject Sprite(UIButton b)
		{
			b.gameObject.AddComponent<UISprite>();
			return b.gameObject;
		}
	}
}
