// The _GameData_ prefab (GameDataProperties): the vehicles with their engines, paints, wheels and accessories, the
// trailer and the cargo the jobs name, in the fewest items that let the menu, garage and cargo jobs run. Art is blank.
using UnityEngine;

namespace Player
{
	/// <summary>
	/// Each public method builds its objects inside Engine.Build and returns the root that the
	/// delegate assigned, made into a prefab as the delegate's last step.
	/// </summary>
	public static class GameData
	{
		/// <summary>
		/// Forward ratios from first gear to top gear; AddEngine copies them into an engine's gear
		/// array behind the reverse and neutral slots.
		/// </summary>
		static readonly float[] FiveGears = { 3.8f, 2.2f, 1.4f, 1f, 0.8f };
		static readonly float[] SixGears = { 4f, 2.8f, 2f, 1.4f, 1f, 0.8f };
		static readonly float[] SevenGears = { 4f, 3f, 2.2f, 1.6f, 1.2f, 0.95f, 0.75f };
		static readonly float[] EightGears = { 4f, 3.1f, 2.4f, 1.8f, 1.4f, 1.1f, 0.9f, 0.72f };
		// The cargo ids CTSGameManager.GetAllJobs draws from.
		static readonly int[] CargoIds = { 4, 5, 20, 21, 22, 23, 24, 25, 26, 30, 31, 41, 42 };
		// IWCargoCenter names a job after the part of the cargo material's name behind '_'.
		static readonly string[] CargoMaterials = { "Cargo_Electronics", "Cargo_Food", "Cargo_Machinery" };

		public static GameObject Prefab()
		{
			GameObject root = null;
			Engine.Build(delegate
			{
				root = Make.Object("_GameData_", null);
				root.AddComponent<GameDataProperties>();
				Transform vehicles = Make.Object("Vehicles", root.transform).transform;

				// Properties adds the default White paint and Steel Wheels, each at id 0, so the
				// light truck needs only its engine here.
				VehicleProperties light = Properties(vehicles, 2, "Light Truck", 90, 0, null, Vehicle<LightTruck>("Light Truck", 3500f));
				AddEngine(light, 0, "Light Engine", 0, 0, null, 400, 2500, FiveGears, 14f, 120f);

				// The heavy truck is built before its VehicleProperties so that its accessories
				// are children of the truck when Properties turns it into a prefab; Vehicle left
				// Accessories empty, and this replaces it.
				CTSVehicle truck = Vehicle<CTSVehicle>("Heavy Truck", 9000f);
				truck.Accessories = new[] {
					Accessory(truck, 401, "Roof Lamps", AccessoryType.eSlot0, 40, null),
					Accessory(truck, 402, "Light Bar", AccessoryType.eSlot0, 70, null),
					Accessory(truck, 403, "Side Skirts", AccessoryType.eSlot1, 250, "iap.accessory.skirts")
				};
				VehicleProperties heavy = Properties(vehicles, 3, "Heavy Truck", 500, 0, null, truck);
				AddEngine(heavy, 0, "Standard Engine", 0, 0, null, 1800, 1400, SixGears, 32f, 300f);
				AddEngine(heavy, 101, "Strong Engine", 90, 0, null, 2200, 1400, SevenGears, 34f, 400f);
				// The one heavy engine with an unlock value (1) and an in-app id, next to a free
				// standard engine and one bought for 90.
				AddEngine(heavy, 102, "Top Engine", 1200, 1, "iap.engine.top", 2600, 1400, EightGears, 36f, 500f);
				Paint(heavy, 201, "Red", 50, 0, null);
				Paint(heavy, 202, "Chrome", 400, 0, "iap.paint.chrome");
				Wheels(heavy, 301, "Alloy Wheels", 60, 0, null);
				Wheels(heavy, 302, "Chrome Wheels", 300, 1, "iap.wheels.chrome");

				// A wrapper (ExtractChildObjects): the garage shows its root; the world drives the child it hands on, which the garage hides.
				CTSVehicle shown = Vehicle<CTSVehicle>("Long-haul Truck", 12000f), driven = Vehicle<CTSVehicle>("Long-haul Truck", 12000f);
				// The driven truck becomes a child of the shown one, so it is part of the prefab
				// that Properties makes from shown.
				driven.transform.parent = shown.transform;
				// Keeps the blob shadow that Vehicle put at index 0 and adds the driven child as a
				// second exterior object.
				shown.ExteriorObjects = new[] { shown.ExteriorObjects[0], driven.gameObject };
				ExtractChildObjects wrapper = shown.gameObject.AddComponent<ExtractChildObjects>();
				wrapper.MainObject = driven.gameObject;
				wrapper.Objects = new[] { driven.gameObject, Make.Object("LongHaulExtra", shown.transform) };
				// Id 1 with an unlock value of 3 and an in-app id; only the shown wrapper is
				// passed, and the driven truck travels inside it.
				VehicleProperties longhaul = Properties(vehicles, 1, "Long-haul Truck", 1500, 3, "iap.truck.longhaul", shown);
				AddEngine(longhaul, 0, "Long-haul Engine", 0, 0, null, 2400, 1300, EightGears, 35f, 600f);

				TrailerProperties trailers = Make.Add<TrailerProperties>("Box Trailer", root.transform);
				trailers.ID = 1;
				// A single trailer prefab serves every tractor.
				trailers.Prefab = new[] { BoxTrailer() };

				Transform cargo = Make.Object("Cargo", root.transform).transform;
				// One crates prefab is shared as the Prefab of every cargo entry below.
				GameObject crates = Make.Add<Tag>("Crates", null).gameObject;
				Make.Part("Load", crates.transform, Make.Mat("Crates"));
				Engine.MakePrefab(crates);
				// The materials cycle with i % 3 across the 13 ids: id 4 gets Electronics, 5 Food,
				// 20 Machinery, 21 Electronics again, and so on up to id 42.
				for (int i = 0; i < CargoIds.Length; i++)
				{
					CargoProperties c = Make.Add<CargoProperties>("Cargo " + CargoIds[i], cargo);
					c.ID = CargoIds[i];
					c.Prefab = crates;
					c.TrailerMaterial = Make.Mat(CargoMaterials[i % CargoMaterials.Length]);
					// Slot 1 is where BoxTrailer puts its cover material; the frame is at slot 0.
					c.TrailerMaterialSlot = 1;
				}
				// The root becomes a prefab only after every vehicle, trailer and cargo child
				// exists under it.
				Engine.MakePrefab(root);
			});
			return root;
		}

		// The light cargo a cargo centre offers a light truck (CTSGameManager.LightCargoPrefab).
		public static GameObject LightCargoPrefab()
		{
			GameObject go = null;
			Engine.Build(delegate
			{
				go = Make.Object("LightCargo", null);
				go.AddComponent<BoxCollider>();
				LightCargo lc = go.AddComponent<LightCargo>();
				// One expression sets DefaultMaterial and passes the same material to the
				// renderer.
				lc.CargoRenderer = Make.Part("Boxes", go.transform, lc.DefaultMaterial = Make.Mat("Cargo_Parcels"));
				lc.Effect = Make.Object("PickupMarker", go.transform);
				Engine.MakePrefab(go);
			});
			return go;
		}

		static VehicleProperties Properties(Transform parent, int id, string name, int price, int unlock, string iap, VehicleInputManager vim)
		{
			VehicleProperties vp = Make.Add<VehicleProperties>(name, parent);
			vp.ID = id;
			vp.Name = name;
			vp.Price = price;
			vp.UnlockValue = unlock;
			vp.IAPId = iap;
			// The flag comes from the controller's type, so only Vehicle<LightTruck> sets it.
			vp.LightTruck = vim is LightTruck;
			// Engines, paints and wheels added after this call go under vp's transform, not into
			// the vehicle prefab.
			vp.Prefab = Engine.MakePrefab(vim.gameObject);
			Paint(vp, 0, "White", 0, 0, null);
			Wheels(vp, 0, "Steel Wheels", 0, 0, null);
			return vp;
		}

		static void AddEngine(VehicleProperties vp, int id, string name, int price, int unlock, string iap, int torque, int rpm, float[] forward, float consumption, float tank)
		{
			EngineProperties e = Make.Add<EngineProperties>(name, vp.transform);
			e.ID = id;
			e.Name = name;
			e.Price = price;
			e.UnlockValue = unlock;
			e.IAPId = iap;
			// Three points at 60%, 100% and 150% of rpm, using integer math. For example, rpm 1400
			// and torque 1800 give (840, 1530), (1400, 1800) and (2100, 1440).
			e.TorqueCurve = new[] { Torque(rpm * 6 / 10, torque * 85 / 100), Torque(rpm, torque), Torque(rpm * 3 / 2, torque * 8 / 10) };
			// Two more slots than forward gears: index 0 is reverse (the negated first gear),
			// index 1 stays 0, and forward gears start at 2. SixGears gives [-4, 0, 4, 2.8, 2,
			// 1.4, 1, 0.8].
			e.Gears = new float[forward.Length + 2];
			e.Gears[0] = -forward[0];
			forward.CopyTo(e.Gears, 2);
			// Every engine gets the same final drive of 4.
			e.FinalDrive = 4f;
			e.FuelConsumption = consumption;
			e.Tank = tank;
		}

		static TorqueCurveData Torque(int rpm, int torque)
		{
			TorqueCurveData d = new TorqueCurveData();
			d.rpm = rpm;
			d.torque = torque;
			return d;
		}

		static void Paint(VehicleProperties vp, int id, string name, int price, int unlock, string iap)
		{
			PaintProperties p = Make.Add<PaintProperties>(name, vp.transform);
			p.ID = id;
			p.Name = name;
			p.Price = price;
			p.UnlockValue = unlock;
			p.IAPId = iap;
			// The paint's material takes the paint's name, so "Red" gives a material named Red.
			p.Mat = Make.Mat(name);
		}

		static void Wheels(VehicleProperties vp, int id, string name, int price, int unlock, string iap)
		{
			WheelProperties w = Make.Add<WheelProperties>(name, vp.transform);
			w.ID = id;
			w.Name = name;
			w.Price = price;
			w.UnlockValue = unlock;
			w.IAPId = iap;
			// Empty meshes, named only so each set of wheels can be told apart.
			w.FrontMesh = new Mesh { name = name + " Front" };
			w.RearMesh = new Mesh { name = name + " Rear" };
			w.SecondMaterial = Make.Mat(name + " Rim");
		}

		static AccessoryProperties Accessory(VehicleInputManager vim, int id, string name, AccessoryType slot, int price, string iap)
		{
			AccessoryProperties a = Make.Add<AccessoryProperties>(name, vim.transform);
			a.ID = id;
			a.Name = name;
			a.Slot = slot;
			a.Price = price;
			a.IAPId = iap;
			// The model is a child of the accessory and starts inactive.
			a.Model = Make.Part("Model", a.transform, Make.Mat(name)).gameObject;
			a.Model.SetActive(false);
			return a;
		}

		// A vehicle prefab's root: the physics stand-in, the controller T and the objects its fields name. Marked by Properties.
		static T Vehicle<T>(string name, float mass) where T : VehicleInputManager
		{
			GameObject go = Make.Object(name, null);
			Transform t = go.transform;
			go.AddComponent<Rigidbody>().mass = mass;
			go.AddComponent<BoxCollider>();
			Drivetrain dt = go.AddComponent<Drivetrain>();
			dt.fuelTanks = new[] { go.AddComponent<FuelTank>() };
			go.AddComponent<Axles>();
			go.AddComponent<CarDynamics>();
			go.AddComponent<IWPlayer>();		// before AttachCargobase, so the truck's cell is known when a restored job routes
			go.AddComponent<AttachCargobase>();	// restores a job left running when the game quit
			T vim = go.AddComponent<T>();

			// The cabin point is offset left, up and forward from the root; the cabin views hang
			// from it.
			Transform cabin = Point("Cabin", t, new Vector3(-0.6f, 2.6f, 2.4f));
			vim.CabinView = Point("CabinView", cabin, Vector3.zero);
			Point("LookAhead", vim.CabinView, Vector3.zero);
			Point("LookSideWindow", vim.CabinView, new Vector3(1.2f, 0f, 0f));
			vim.TopView = Point("TopView", t, new Vector3(0f, 30f, 0f));
			// A 90° turn about x makes the top view, 30 units up, look straight down.
			vim.TopView.localRotation = Quaternion.Euler(90f, 0f, 0f);
			vim.PaintRenderers = new[] { Make.Part("Body", t, Make.Mat("Body")) };
			Material tyre = Make.Mat("Tyre"), rim = Make.Mat("Rim");
			vim.FrontWheels = new[] { Wheel("WheelFrontLeft", t, tyre, rim), Wheel("WheelFrontRight", t, tyre, rim) };
			vim.RearWheels = new[] { Wheel("WheelRearLeft", t, tyre, rim), Wheel("WheelRearRight", t, tyre, rim) };
			GameObject lamps = Make.Add<Light>("Headlamps", t).gameObject;
			// Headlamps and horn start inactive.
			lamps.SetActive(false);
			vim.Headlamps = new[] { lamps };
			AudioSource horn = Make.Add<AudioSource>("Horn", t);
			horn.clip = new AudioClip { name = "Horn" };
			vim.Horn = horn.gameObject;
			vim.Horn.SetActive(false);
			vim.ExteriorObjects = new[] { Make.Add<BlobShadowController>("BlobShadow", t).gameObject };
			// A separate child collider carries the IWTrigger tag.
			Make.Add<BoxCollider>("EffectSensor", t).tag = "IWTrigger";
			TrafficScene.Hull(t, new Vector3(0f, 0.5f, 0f), new Vector3(2.5f, 3.6f, 7f));	// the truck stands 0.8 above the road
			// Empty by default; only the heavy truck assigns accessories afterwards.
			vim.Accessories = new AccessoryProperties[0];

			TurnSignals signals = go.AddComponent<TurnSignals>();
			signals.DirLeftMat = Make.Mat("SignalLeft");
			signals.DirRightMat = Make.Mat("SignalRight");
			signals.BlinkAudio = new AudioClip { name = "Blink" };
			// One part carries both signal materials, left at slot 0 and right at slot 1.
			Make.Part("SignalLamps", t, signals.DirLeftMat, signals.DirRightMat);
			ReverseLights reverse = go.AddComponent<ReverseLights>();
			reverse.ReverseMat = Make.Mat("ReverseLamps");
			Make.Part("ReverseLamps", t, reverse.ReverseMat);

			CTSVehicle tractor = vim as CTSVehicle;
			// The tow point is 1.3 up and 3 back, the same height as the box trailer's anchor.
			if (tractor != null) tractor.TrailerTowPoint = Point("TowPoint", t, new Vector3(0f, 1.3f, -3f));
			LightTruck van = vim as LightTruck;
			if (van != null)
			{
				// LightTruck shows its load through a LightCargo of its own; parking finds it from the truck's collider.
				LightCargo load = go.AddComponent<LightCargo>();
				// DefaultMaterial is set and used as the renderer's material in one expression.
				load.CargoRenderer = Make.Part("Load", t, load.DefaultMaterial = Make.Mat("LoadCover"));
				van.VisualCargo = load.CargoRenderer.gameObject;
				// The visible load starts hidden.
				van.VisualCargo.SetActive(false);
			}
			return vim;
		}

		static GameObject BoxTrailer()
		{
			GameObject go = Make.Object("BoxTrailer", null);
			go.AddComponent<Rigidbody>().mass = 6000f;
			go.AddComponent<BoxCollider>();
			go.AddComponent<ConfigurableJoint>();
			Trailer tr = go.AddComponent<Trailer>();
			tr.Type = TrailerType.eTrailer2;
			tr.Anchor = Point("Anchor", go.transform, new Vector3(0f, 1.3f, 5.5f));
			tr.Stand = Make.Add<BoxCollider>("Stand", go.transform);
			tr.DefaultMaterial = Make.Mat("TrailerCover");
			tr.DefaultMaterialSlot = 1;
			// Frame at slot 0 and cover at slot 1, matching DefaultMaterialSlot and the cargo
			// entries' TrailerMaterialSlot.
			tr.Renderer = Make.Part("Body", go.transform, Make.Mat("TrailerFrame"), tr.DefaultMaterial);
			return Engine.MakePrefab(go);
		}

		/// <summary>
		/// Creates a child and places it at position relative to its parent.
		/// </summary>
		internal static Transform Point(string name, Transform parent, Vector3 position)
		{
			Transform t = Make.Object(name, parent).transform;
			t.localPosition = position;
			return t;
		}

		static MeshFilter Wheel(string name, Transform parent, Material tyre, Material rim)
		{
			// Returns the MeshFilter that Make.Part added, whose empty mesh the wheel fields hold.
			return Make.Part(name, parent, tyre, rim).GetComponent<MeshFilter>();
		}
	}
}
