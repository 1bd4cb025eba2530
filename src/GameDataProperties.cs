/*
 * Gathers the vehicle, trailer and cargo definitions from child objects and looks them up by ID.
 * Initialize runs in Awake, and the Vehicles and Trailers getters run it again when their data is
 * missing. It builds arrays that turn each ID into an array index, so every ID must lie between 0
 * and the item count. It also resets active vehicle parts the local player doesn't own, adds or
 * removes items tied to an in-app purchase ID, and converts vehicle state to and from a
 * dictionary.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameDataProperties : MonoBehaviour {
	public VehicleProperties[] Vehicles
	{
		get
		{
			// Vehicles reinitializes when its array is empty as well as when it is unset, but
			// Trailers only reinitializes when its array is unset.
			if(_vehicles == null || _vehicles.Length == 0)
				Initialize();
			return _vehicles;
		}
	}
	
	public TrailerProperties[] Trailers
	{
		get
		{
			if(_trailers == null)
				Initialize();
			return _trailers;
		}
	}
	
	public GameObject GetTrailerPrefab(TrailerType type)
	{
		foreach(TrailerProperties tp in Trailers)
		{
			// A match is found by the Trailer type on the first prefab, and then a random prefab
			// from that entry is returned. The result is null if no entry has the type.
			if(tp.Prefab[0].GetComponent<Trailer>().Type == type)
			{
				if(tp.Prefab.Length > 1)
					return tp.Prefab[Random.Range(0, tp.Prefab.Length)];
				return tp.Prefab[0];
			}
		}
		return null;
	}
	
	public TrailerProperties GetTrailer(int id)
	{
		// This reads the map directly, so Initialize must already have run. An ID that is in range
		// but has no entry reads 0 and returns the first trailer.
		return _trailers[_traileridmap[id]];
	}
	
	public VehicleProperties GetVehicle(int id)
	{
		if(id < 0)
		{
			return null;
		}
		return _vehicles[_vehicleidmap[id]];
	}
	
	public CargoProperties GetCargo(int id)
	{
		if(_cargomap.ContainsKey(id))
		{
			return _cargomap[id];
		}
		return null;
	}
	
	public void Initialize()
	{
		_vehicles = GetComponentsInChildren<VehicleProperties>();
		// The map has count+1 slots so IDs from 1 to count fit. For example, vehicles with IDs 1,
		// 2 and 3 give the map [0,0,1,2].
		_vehicleidmap = new int[_vehicles.Length+1];
		for(int i = 0; i < _vehicles.Length; i++)
		{
			_vehicles[i].DataIdx = i;
			_vehicleidmap[_vehicles[i].ID] = i;
		}
		
		_trailers = GetComponentsInChildren<TrailerProperties>();
		_traileridmap = new int[_trailers.Length+1];
		for(int i = 0; i < _trailers.Length; i++)
		{
			_trailers[i].DataIdx = i;
			_traileridmap[_trailers[i].ID] = i;
		}
		
		// Clearing first lets Initialize run again without Add throwing for IDs already present.
		// Two cargo entries that share an ID still throw.
		_cargomap.Clear();
		var cargo = GetComponentsInChildren<CargoProperties>();
		foreach(var c in cargo)
		{
			_cargomap.Add(c.ID, c);
		}
	}
	
	/// <summary>
	/// Returns true if any engine, paint, wheel or accessory was set back to 0 because the player
	/// doesn't own it.
	/// </summary>
	public bool UpdateActiveItems()
	{
		LocalPlayer lp = LocalPlayer.Instance();
		bool wasreset = false;
		foreach(VehicleProperties vp in Vehicles)
		{
			if(lp.IsItem(vp.ActiveEngine) == false)
			{
				vp.ActiveEngine = 0;
				wasreset = true;
			}
			if(lp.IsItem(vp.ActivePaint) == false)
			{
				vp.ActivePaint = 0;
				wasreset = true;
			}
			if(lp.IsItem(vp.ActiveWheel) == false)
			{
				vp.ActiveWheel = 0;
				wasreset = true;
			}
			// Accessory slots are indexed by their AccessoryType value.
			for(int i = 0; i < vp.Accessories.Length; i++)
			{
				if(lp.IsItem(vp.GetAccessory((AccessoryType)i)) == false)
				{
					vp.SetAccessory((AccessoryType)i, 0);
					wasreset = true;
				}
			}
		}
		return wasreset;
	}
	
	public void UpdateXP(float change)
	{
	}
	
	/// <summary>
	/// Only vehicle ownership goes through Owned. Matching paints, engines and wheels, and the
	/// accessories on each vehicle prefab's input manager, are removed from the given player
	/// directly.
	/// </summary>
	public void LockLocalIap(string id, LocalPlayer local)
	{
		foreach(VehicleProperties vp in Vehicles)
		{
			if(vp.IAPId == id)
				vp.Owned = false;
			foreach(PaintProperties pp in vp.Paints)
			{
				if(pp.IAPId == id)
					local.RemoveItem(pp.ID);
			}
			foreach(EngineProperties ep in vp.Engines)
			{
				if(ep.IAPId == id)
					local.RemoveItem(ep.ID);
			}
			foreach(WheelProperties wp in vp.Wheels)
			{
				if(wp.IAPId == id)
					local.RemoveItem(wp.ID);
			}
			foreach(AccessoryProperties ap in vp.Prefab.GetComponent<VehicleInputManager>().Accessories)
			{
				if(ap.IAPId == id)
					local.RemoveItem(ap.ID);
			}
		}
	}
	
	/// <summary>
	/// Mirrors LockLocalIap but adds items instead of removing them.
	/// </summary>
	public void UnlockLocalIap(string id, LocalPlayer local)
	{
		foreach(VehicleProperties vp in Vehicles)
		{
			if(vp.IAPId == id)
				vp.Owned = true;
			foreach(PaintProperties pp in vp.Paints)
			{
				if(pp.IAPId == id)
					local.AddItem(pp.ID);
			}
			foreach(EngineProperties ep in vp.Engines)
			{
				if(ep.IAPId == id)
					local.AddItem(ep.ID);
			}
			foreach(WheelProperties wp in vp.Wheels)
			{
				if(wp.IAPId == id)
					local.AddItem(wp.ID);
			}
			foreach(AccessoryProperties ap in vp.Prefab.GetComponent<VehicleInputManager>().Accessories)
			{
				if(ap.IAPId == id)
					local.AddItem(ap.ID);
			}
		}
	}
	
	/// <summary>
	/// Serializes as a dictionary whose "Vehicles" key holds a list of each vehicle's Data. The
	/// setter finds each entry's vehicle through its "id" value and the ID map.
	/// </summary>
	public object Data {
		get {
			Dictionary<string, System.Object> dict = new Dictionary<string, System.Object>();
			List<System.Object> lso = new List<System.Object>();
			foreach(VehicleProperties vp in Vehicles)
			{
				lso.Add(vp.Data);
			}
			dict.Add("Vehicles", lso);
			return dict;
		}
		set {
			Dictionary<string, System.Object> state = value as Dictionary<string, System.Object>;
			foreach(System.Object obj in (state["Vehicles"] as System.Collections.IList))
			{
				System.Collections.IDictionary idict = obj as System.Collections.IDictionary;
				int id = SSTools.GetDictInt("id", idict);
				Vehicles[_vehicleidmap[id]].Data = obj;
			}
		}
	}
	
	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		Initialize();
	}
	
	private int[] _vehicleidmap;
	private int[] _traileridmap;
	private VehicleProperties[] _vehicles;
	private TrailerProperties[] _trailers;
	private Dictionary<int, CargoProperties> _cargomap = new Dictionary<int, CargoProperties>();
}
