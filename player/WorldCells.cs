// The world's prefabs for IWManager and IWMinimap: the map cells (IWCell and its subclasses with their lanes of
// TrafficWaypoints, destinations, arrow objects and road), the assets the map places, the direction arrows and the
// minimap tile; and SheetPathManager's destination table for the map in src/Resources/map.json.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Player
{
	public static class WorldCells
	{
		const IWDirection N = IWDirection.IWNorth, S = IWDirection.IWSouth, W = IWDirection.IWWest, E = IWDirection.IWEast;
		static readonly IWDirection[] Sides = { N, S, W, E };

		// Cell prefab ids as the map names them.
		const int Straight = 2, CurveNE = 3, CurveNW = 4, CurveSE = 5, CurveSW = 6, Junction = 10, Roundabout = 11,
			Overpass = 12, CargoCell = 20, FuelCell = 21;
		// Asset prefab ids; 204 is a cargo centre whose name FillDestinationNames files under destination 0 and up.
		const int House = 100, CargoCenter = 204, FuelStation = 300;
		// The layer of the roads, which Help and the truck's spawn cast down onto (mask 4096).
		const int RoadLayer = 12;

		public static GameObject[] Cells()
		{
			List<GameObject> cells = new List<GameObject>();
			cells.Add(Cell<IWCell>(Straight, W | E).gameObject);
			cells.Add(Cell<IWCell>(CurveNE, N | E).gameObject);
			cells.Add(Cell<IWCell>(CurveNW, N | W).gameObject);
			cells.Add(Cell<IWCell>(CurveSE, S | E).gameObject);
			cells.Add(Cell<IWCell>(CurveSW, S | W).gameObject);
			cells.Add(Cell<IWIntersection>(Junction, N | S | W | E).gameObject);
			IWRoundabout r = Cell<IWRoundabout>(Roundabout, N | S | W | E);
			r.Arrows = new GameObject[4];
			for (int i = 0; i < 4; i++) r.Arrows[i] = Arrow("Arrow" + i, r.transform);
			cells.Add(r.gameObject);
			cells.Add(Cell<IWOverpassIntersection>(Overpass, N | S | W | E).gameObject);
			IWCargoCell cargo = Cell<IWCargoCell>(CargoCell, W | E);
			// The map puts a cargo centre north of the road, a fuel station south of it.
			cargo.TurnRightEntry = E;
			cargo.TurnRightExit = W;
			Destination(cargo, IWDestinationType.IWDestination3);
			cells.Add(cargo.gameObject);
			IWFuelStationCell fuel = Cell<IWFuelStationCell>(FuelCell, W | E);
			fuel.RightTurnEntry = W;
			Destination(fuel, IWDestinationType.IWDestination4);
			cells.Add(fuel.gameObject);
			TrafficScene.Lanes(cells);
			foreach (GameObject c in cells) Engine.MakePrefab(c);
			return cells.ToArray();
		}

		// A cell with one lane each way through each of its sides: entries 50 m out, exits 30 m out (so the entry
		// ahead is the nearest waypoint for a while after each border), each entry leading to every other side's exit.
		// Every GameObject field of the cell's class is an arrow object, hidden until the route shows it.
		static T Cell<T>(int id, IWDirection exits) where T : IWCell
		{
			T c = Make.Add<T>(typeof(T).Name + id, null);
			c.PrefabId = id;
			c.Exits = exits;
			foreach (IWDirection d in Sides)
			{
				if ((exits & d) == 0) continue;
				Lanes(c, d, true)[0] = Waypoint("In" + d, c.transform, -Out(d), Out(d) * 50f);
				Lanes(c, d, false)[0] = Waypoint("Out" + d, c.transform, Out(d), Out(d) * 30f);
			}
			foreach (IWDirection from in Sides)
			{
				if ((exits & from) == 0) continue;
				List<TrafficWaypoint> to = new List<TrafficWaypoint>();
				foreach (IWDirection d in Sides)
					if (d != from && (exits & d) != 0) to.Add(Lanes(c, d, false)[0]);
				TrafficWaypoint entry = Lanes(c, from, true)[0];
				entry.Destinations = to.ToArray();
				if (to.Count < 3) continue;
				// At a crossing each way in keeps its own waypoints up to where the lanes part, so the waypoint ahead
				// tells which side a truck came in by (IWManager.GetCellEntryFromWaypoint).
				TrafficWaypoint inner = Waypoint("Inner" + from, c.transform, -Out(from), Out(from) * 40f);
				TrafficWaypoint ahead = Waypoint("Ahead" + from, c.transform, -Out(from), Out(from) * 10f);
				ahead.Destinations = new[] { Lanes(c, IWManager.GetOppositeDirection(from), false)[0] };
				to.Remove(ahead.Destinations[0]);
				to.Insert(0, ahead);
				inner.Destinations = to.ToArray();
				entry.Destinations = new[] { inner };
			}
			foreach (FieldInfo f in typeof(T).GetFields())
				if (f.FieldType == typeof(GameObject)) f.SetValue(c, Arrow(f.Name, c.transform));
			// The road: a flat box over the whole cell, its top at the cell's height.
			GameObject road = Make.Add<BoxCollider>("Road", c.transform).gameObject;
			road.layer = RoadLayer;
			road.transform.localPosition = new Vector3(0f, -0.5f, 0f);
			road.transform.localScale = new Vector3(108f, 1f, 108f);
			return c;
		}

		static TrafficWaypoint[] Lanes(IWCell c, IWDirection d, bool entries)
		{
			if (d == N) return entries ? c.TrafficNorthEntries : c.TrafficNorthExits;
			if (d == S) return entries ? c.TrafficSouthEntries : c.TrafficSouthExits;
			if (d == W) return entries ? c.TrafficWestEntries : c.TrafficWestExits;
			return entries ? c.TrafficEastEntries : c.TrafficEastExits;
		}

		// The grid runs north along world x and west along world z (IWCell.Initialize).
		static Vector3 Out(IWDirection d)
		{
			if (d == N) return Vector3.right;
			if (d == S) return -Vector3.right;
			if (d == W) return Vector3.forward;
			return -Vector3.forward;
		}

		// A waypoint on the right-hand lane of a road heading `heading`.
		static TrafficWaypoint Waypoint(string name, Transform cell, Vector3 heading, Vector3 along)
		{
			TrafficWaypoint w = Make.Add<TrafficWaypoint>(name, cell);
			w.transform.localPosition = along + new Vector3(heading.z, 0f, -heading.x) * 2f;
			w.transform.localRotation = Quaternion.LookRotation(heading);
			return w;
		}

		static void Destination(IWCell c, IWDestinationType type)
		{
			IWDestination d = Make.Add<IWDestination>("Destination", c.transform);
			d.Type = type;
			d.AccessFrom = c.Exits;
			c.Destinations = new[] { d };
		}

		static GameObject Arrow(string name, Transform parent)
		{
			GameObject a = Make.Object(name, parent);
			a.transform.localPosition = new Vector3(0f, 2.9f, 0f);
			a.SetActive(false);
			return a;
		}

		public static GameObject[] Assets()
		{
			IWAsset house = Make.Add<IWAsset>("House", null);
			house.PrefabId = House;

			IWCargoCenter cc = Make.Add<IWCargoCenter>("CargoCenter", null);
			cc.PrefabId = CargoCenter;
			cc.Type = IWAssetType.IWCargoCenter;
			cc.Spawns = new Transform[3];
			for (int i = 0; i < 3; i++)
			{
				cc.Spawns[i] = Make.Object("Spawn" + i, cc.transform).transform;
				cc.Spawns[i].localPosition = new Vector3(8f * i - 8f, 0f, 10f);
			}
			ParkingHelper parking = Make.Add<ParkingHelper>("Parking", cc.transform);
			parking.CargoCenter = cc;
			parking.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			parking.gameObject.SetActive(false);
			cc.ParkingEffect = parking.gameObject;

			IWFuelStation fuel = Make.Add<IWFuelStation>("FuelStation", null);
			fuel.PrefabId = FuelStation;
			fuel.Type = IWAssetType.IWFuelStation;
			fuel.gameObject.AddComponent<BoxCollider>().isTrigger = true;

			return new[] { Engine.MakePrefab(house.gameObject), Engine.MakePrefab(cc.gameObject), Engine.MakePrefab(fuel.gameObject) };
		}

		// The arrows a plain cell of three or more exits shows: left, right, straight on.
		public static GameObject[] Arrows()
		{
			return new[] { Engine.MakePrefab(Make.Object("ArrowLeft", null)), Engine.MakePrefab(Make.Object("ArrowRight", null)),
				Engine.MakePrefab(Make.Object("ArrowStraight", null)) };
		}

		public static GameObject MinimapTile()
		{
			return Engine.MakePrefab(Make.Add<UITexture>("MinimapTile", null).gameObject);
		}

		// Cell of each of the 54 destinations, in the order FillDestinationNames names them; zero where the map has none.
		public static List<Vector2> Destinations()
		{
			List<Vector2> des = new List<Vector2>(new Vector2[54]);
			des[0] = new Vector2(7f, 7f);
			des[1] = new Vector2(7f, 6f);
			des[2] = new Vector2(5f, 8f);
			return des;
		}
	}
}
