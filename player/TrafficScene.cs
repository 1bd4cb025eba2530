// The traffic level CTSGameManager loads over the world when traffic is on: TrafficSystem with its cars (SimpleTraffic),
// and far off the map a lane where TrafficSpawn sends physics cars (TrafficLogic), with a crossing an NPCAgent roams
// over. Also what the world needs for traffic and pedestrians: waypoint triggers and opposite lanes in the cells, the
// junction's lights (TrafficManager), give way at the roundabout, and IWManager's pedestrian and target prefabs.
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
	// Stands in for Unity's physics between the traffic cars and the waypoints' triggers: a car whose centre comes within
	// Reach of a waypoint enters its trigger (OnTriggerEnter to the car), and enters it again only after leaving it. The
	// level's own cars are looked at every step; the waypoints (where they stand) and the spawned physics cars are looked
	// up 4 times a second.
	public class WaypointContacts : MonoBehaviour
	{
		const float Reach = 1.5f;
		HashSet<KeyValuePair<Component, Collider>> _inside = new HashSet<KeyValuePair<Component, Collider>>();
		Object[] _waypoints, _spawned;
		Vector3[] _at;
		float _lookup;

		void FixedUpdate()
		{
			if (Time.time >= _lookup)
			{
				_lookup = Time.time + 0.25f;
				_waypoints = FindObjectsOfType(typeof(TrafficWaypoint));
				_at = System.Array.ConvertAll(_waypoints, w => ((TrafficWaypoint)w).Transf.position);
				_spawned = FindObjectsOfType(typeof(TrafficLogic));
			}
			List<Component> cars = new List<Component>(GetComponentsInChildren<SimpleTraffic>());
			foreach (TrafficLogic car in _spawned)
				if (car != null) cars.Add(car);
			HashSet<KeyValuePair<Component, Collider>> now = new HashSet<KeyValuePair<Component, Collider>>();
			foreach (Component car in cars)
			{
				Vector3 p = car.transform.position;
				for (int i = 0; i < _at.Length; i++)
				{
					TrafficWaypoint w = (TrafficWaypoint)_waypoints[i];
					if ((_at[i] - p).sqrMagnitude > Reach * Reach || (w.Transf.position - p).sqrMagnitude > Reach * Reach || !w.gameObject.activeInHierarchy) continue;
					KeyValuePair<Component, Collider> contact = new KeyValuePair<Component, Collider>(car, w.collider);
					now.Add(contact);
					if (!_inside.Contains(contact)) car.SendMessage("OnTriggerEnter", w.collider, SendMessageOptions.DontRequireReceiver);
				}
			}
			_inside = now;
		}
	}

	// Stands in for Unity's renderer visibility: a shown renderer is in the camera's view from the first frame it is drawn.
	public class Drawn : MonoBehaviour
	{
		bool _seen;

		void OnDisable() { _seen = false; }

		void LateUpdate()
		{
			if (_seen) return;
			_seen = true;
			SendMessage("OnBecameVisible");
		}
	}

	public static class TrafficScene
	{
		static readonly Vector3 Front = new Vector3(0f, 0f, 2f);
		// The layer of the traffic cars and the truck, which a car looks ahead for.
		public const int CarLayer = 13;
		static readonly string[] SideNames = { "North", "South", "West", "East" };

		public static void Build()
		{
			Transform level = Make.Object(WorldScene.TrafficLevel, null).transform;
			level.gameObject.AddComponent<WaypointContacts>();
			TrafficSystem ts = level.gameObject.AddComponent<TrafficSystem>();
			ts.VehicleLimit = 3;
			ts.BodyColors = new[] { Make.Mat("Red"), Make.Mat("Blue"), Make.Mat("Silver") };
			ts.Vehicles = new GameObject[ts.VehicleLimit];
			for (int i = 0; i < ts.Vehicles.Length; i++) ts.Vehicles[i] = Car("Car" + (i + 1), level);
			SpawnLane(level);
		}

		// An ambient car: SimpleTraffic with its body, its lamps and the points at its front it looks ahead from.
		static GameObject Car(string name, Transform parent)
		{
			GameObject go = Make.Object(name, parent);
			go.AddComponent<Rigidbody>();
			go.AddComponent<BoxCollider>();
			SimpleTraffic st = go.AddComponent<SimpleTraffic>();
			st.Traffic = 1 << CarLayer;
			Transform t = go.transform;
			st.RaycastOrigin = GameData.Point("RaycastOrigin", t, Front);
			st.Raycast1 = GameData.Point("Raycast1", t, Front + Vector3.left);
			st.Raycast2 = GameData.Point("Raycast2", t, Front + Vector3.right);
			Hull(t, new Vector3(0f, 0.5f, 0f), new Vector3(1.8f, 1.4f, 3.8f));
			st.Body = Make.Part("Body", t, Make.Mat("Glass"), Make.Mat("Paint"));
			st.BrakeLight = Make.Part("BrakeLamps", t, Make.Mat("BrakeLamps"));
			st.TurnLeftLight = Make.Part("TurnLeftLamp", t, Make.Mat("TurnLeftLamp"));
			st.TurnRightLight = Make.Part("TurnRightLamp", t, Make.Mat("TurnRightLamp"));
			return go;
		}

		// The body the cars behind look ahead for: a box on the car layer from just under the road to the roof.
		internal static void Hull(Transform car, Vector3 centre, Vector3 size)
		{
			Transform hull = Make.Add<BoxCollider>("Hull", car).transform;
			hull.gameObject.layer = CarLayer;
			hull.localPosition = centre;
			hull.localScale = size;
		}

		// The lane 5 km off the map: four waypoints with a bend and a stop line at the end, TrafficSpawn at its start,
		// and a crossing over it between two spots an NPCAgent walks between.
		static void SpawnLane(Transform level)
		{
			Transform lane = Make.Object("SpawnLane", level).transform;
			lane.position = new Vector3(5000f, 0f, 0f);
			Vector3[] at = { Vector3.zero, new Vector3(0f, 0f, 30f), new Vector3(15f, 0f, 55f), new Vector3(15f, 0f, 85f) };
			TrafficWaypoint[] w = new TrafficWaypoint[at.Length];
			for (int i = at.Length - 1; i >= 0; i--)
			{
				w[i] = Make.Add<TrafficWaypoint>("Lane" + i, lane);
				w[i].transform.localPosition = at[i];
				w[i].transform.localRotation = Quaternion.LookRotation(i == 0 ? at[1] : at[i] - at[i - 1]);
				w[i].gameObject.AddComponent<BoxCollider>().isTrigger = true;
				if (i < at.Length - 1) w[i].Destinations = new[] { w[i + 1] };
			}
			w[at.Length - 1].Stop = true;

			TrafficSpawn spawn = Make.Add<TrafficSpawn>("TrafficSpawn", lane);
			spawn.SpawnPoint = w[0].transform;
			spawn.Vehicles = new[] { PhysicsCar() };
			spawn.MaxVehicles = 1;
			spawn.MinSpawnInterval = 2f;
			spawn.MaxSpawnInterval = 4f;
			spawn.MaxLifeTime = 60f;

			PedestrianCrossing[] crossing = new PedestrianCrossing[2];
			NPCAgent walker = Person<NPCMovement>("Walker", lane).gameObject.AddComponent<NPCAgent>();
			walker.Destinations = new Transform[2];
			for (int i = 0; i < 2; i++)
			{
				float side = i == 0 ? -1f : 1f;
				crossing[i] = Make.Add<PedestrianCrossing>("Crossing" + i, lane);
				crossing[i].transform.localPosition = at[1] + new Vector3(3f * side, 0f, 0f);
				crossing[i].gameObject.AddComponent<BoxCollider>().isTrigger = true;
				crossing[i].NotifyWaypoints = crossing[i].CheckWaypoints = new[] { w[1] };
				walker.Destinations[i] = Make.Add<NPCAgentTarget>("WalkerSpot" + i, lane).transform;
				walker.Destinations[i].localPosition = at[1] + new Vector3(8f * side, 0f, 0f);
			}
			crossing[0].OtherSide = crossing[1];
			crossing[1].OtherSide = crossing[0];
			walker.transform.localPosition = walker.Destinations[0].localPosition;
			walker.GetComponent<NPCMovement>().enabled = false;
			NavMeshAgent agent = walker.gameObject.AddComponent<NavMeshAgent>();
			agent.speed = 2f;
			agent.stoppingDistance = 0.5f;
			// Nothing in the scripts starts an agent; the level starts it on its way as the scene loads.
			walker.StartNavigation();
		}

		// A physics car for TrafficSpawn: TrafficLogic on the vehicle physics stand-in.
		static GameObject PhysicsCar()
		{
			GameObject go = Make.Object("PhysicsCar", null);
			go.AddComponent<Rigidbody>().mass = 1200f;
			go.AddComponent<BoxCollider>();
			go.AddComponent<Drivetrain>();
			go.AddComponent<Axles>();
			go.AddComponent<CarDynamics>();
			go.AddComponent<SoundController>();
			TrafficLogic tl = go.AddComponent<TrafficLogic>();
			tl.RaycastOrigin = GameData.Point("RaycastOrigin", go.transform, Front);
			tl.Layer = 1 << CarLayer;
			Make.Part("Body", go.transform, Make.Mat("Paint"));
			return Engine.MakePrefab(go);
		}

		// A person: the Animator, the mover T with the skins and clothes it dresses the skinned mesh in, the collider cars
		// hit, and the skeleton RagdollHelper ragdolls.
		static T Person<T>(string name, Transform parent) where T : NPCMovement
		{
			GameObject go = Make.Object(name, parent);
			go.AddComponent<Animator>();
			T npc = go.AddComponent<T>();
			npc.Skins = new[] { Make.Mat("SkinLight"), Make.Mat("SkinDark") };
			npc.Clothes = new[] { Make.Mat("ClothesBlue"), Make.Mat("ClothesRed") };
			npc.HitTrigger = Make.Add<BoxCollider>("HitTrigger", go.transform);
			npc.HitTrigger.isTrigger = true;
			Make.Object("Skeleton", go.transform).tag = "Skeleton";
			go.AddComponent<RagdollHelper>();
			Make.Add<SkinnedMeshRenderer>("Mesh", go.transform).sharedMaterials = new[] { npc.Skins[0], npc.Clothes[0] };
			return npc;
		}

		// IWManager's prefabs for a cell's pedestrians: the target they walk between and the pedestrian, who walks while
		// the camera sees it (NPCHelper).
		public static void Pedestrians(IWManager iw)
		{
			IWNPCTarget target = Make.Add<IWNPCTarget>("NPCTarget", null);
			target.NextTargets = new NPCMovementTarget[0];
			target.gameObject.AddComponent<MeshRenderer>();
			iw.NPCWaypoint = Engine.MakePrefab(target.gameObject);
			IWNPCMovement npc = Person<IWNPCMovement>("Pedestrian", null);
			npc.gameObject.AddComponent<CharacterController>();
			GameObject mesh = npc.GetComponentInChildren<SkinnedMeshRenderer>().gameObject;
			mesh.AddComponent<NPCHelper>().NPC = npc;
			mesh.AddComponent<Drawn>();
			iw.NPCPrefabs = new[] { Engine.MakePrefab(npc.gameObject) };
		}

		// The world's cells: every waypoint a trigger, each side's two lanes each other's opposite (TrafficSystem spawns
		// on both), lights at the junction where the lanes part, and the side roads giving way at the roundabout.
		public static void Lanes(IEnumerable<GameObject> cells)
		{
			foreach (GameObject go in cells)
			{
				foreach (TrafficWaypoint w in go.GetComponentsInChildren<TrafficWaypoint>(true))
					w.gameObject.AddComponent<BoxCollider>().isTrigger = true;
				IWCell c = go.GetComponent<IWCell>();
				TrafficWaypoint[] ins = { c.TrafficNorthEntries[0], c.TrafficSouthEntries[0], c.TrafficWestEntries[0], c.TrafficEastEntries[0] };
				TrafficWaypoint[] outs = { c.TrafficNorthExits[0], c.TrafficSouthExits[0], c.TrafficWestExits[0], c.TrafficEastExits[0] };
				for (int i = 0; i < 4; i++)
					if (ins[i] != null)
					{
						ins[i].Opposite = outs[i];
						outs[i].Opposite = ins[i];
					}
				if (c is IWIntersection) Lights(c, ins);
				if (c is IWRoundabout)
				{
					// Ahead of the west and east ways in, and the exits they cross to.
					TrafficWaypoint[] main = { ins[2].Destinations[0].Destinations[0], outs[3], ins[3].Destinations[0].Destinations[0], outs[2] };
					ins[0].Destinations[0].AdditionalPriorities = ins[1].Destinations[0].AdditionalPriorities = main;
				}
			}
		}

		// North and south, then west and east, get green in turn; each light stands at the waypoint where its way in parts.
		static void Lights(IWCell c, TrafficWaypoint[] ins)
		{
			TrafficManager tm = Make.Add<TrafficManager>("TrafficLights", c.transform);
			tm.Sets = new TrafficSet[2];
			for (int s = 0; s < 2; s++)
			{
				tm.Sets[s] = new TrafficSet { Lights = new TrafficLight[2], Waypoints = new TrafficWaypoint[2] };
				for (int k = 0; k < 2; k++)
				{
					TrafficWaypoint inner = ins[s * 2 + k].Destinations[0];
					TrafficLight l = Make.Add<TrafficLight>("Light" + SideNames[s * 2 + k], tm.transform);
					l.transform.localPosition = inner.transform.localPosition;
					l.RedLight = Make.Object("Red", l.transform);
					l.YellowLight = Make.Object("Yellow", l.transform);
					l.GreenLight = Make.Object("Green", l.transform);
					tm.Sets[s].Lights[k] = l;
					tm.Sets[s].Waypoints[k] = inner;
				}
			}
		}
	}
}
