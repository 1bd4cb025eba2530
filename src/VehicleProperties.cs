/*
 * Holds one vehicle's loadout: the chosen engine, wheel and paint IDs, a fuel level and five
 * accessory slots. Data turns this loadout into a string-keyed dictionary and reads it back for
 * saving. Engine, wheel and paint options are child components, gathered on first use and looked
 * up by ID. Jobs, fuel, mileage and ownership are read from the LocalPlayer singleton or
 * PlayerPrefs rather than from this instance's fields.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class VehicleProperties : MonoBehaviour
{
    private int _dataIdx;
    private bool _owned;
    private int _activeengine;
    private int _activewheel;
    private int _activepaint;
    private int _jobs;
    private int _mileage;
    private float _fuellevel = 100;
    /// <summary>
    /// One slot per AccessoryType, indexed by casting the enum to int. A value of 0 means empty,
    /// which is how Data decides whether to write the array at all.
    /// </summary>
    private int[] _accessories = new int[5];
    private EngineProperties[] _engines;
    private WheelProperties[] _wheels;
    private PaintProperties[] _paints;

    public int ID;
    public string Name;
    public string IAPId;
    public int UnlockValue;
    public int Price;
    public bool LightTruck;
    public GameObject Prefab;

    public int GetAccessory(AccessoryType t)
    {
        return _accessories[(int)t];
    }

    public void SetAccessory(AccessoryType t, int id)
    {
        _accessories[(int)t] = id;
    }

    /// <summary>
    /// Returns the field itself, not a copy, so writes by callers change this vehicle's slots.
    /// </summary>
    public int [] Accessories
    {
        get { return _accessories; }
    }

    /// <summary>
    /// Reads come from LocalPlayer, not _jobs, so every vehicle reports the same player-wide count.
    /// </summary>
    public int Jobs
    {
        get { return LocalPlayer.Instance().Jobs; }
        set
        {
            _jobs = value;
            LocalPlayer.Instance().Jobs = value;
        }
    }

    public void CopyUnlocks()
    {
    }

    /// <summary>
    /// Only values that differ from the defaults are written: part IDs of 0 or below, fuel equal to
    /// the active engine's tank, and all-zero accessories are left out. For example, engine 2 with
    /// a full tank and no accessories saves as just id and Engine.
    /// </summary>
    public object Data
    {
        get
        {
            Dictionary<string, object> d = new Dictionary<string, object>();
            d.Add("id", ID);
            if (_activeengine > 0)
                d.Add("Engine", _activeengine);
            if (_activewheel > 0)
                d.Add("Wheel", _activewheel);
            if (_activepaint > 0)
                d.Add("Paint", _activepaint);
            if (_fuellevel != GetEngine(_activeengine).Tank)
                d.Add("Fuel", _fuellevel);
            if (_accessories[0] != 0 || _accessories[1] != 0 || _accessories[2] != 0 || _accessories[3] != 0 || _accessories[4] != 0)
            d.Add("Accessories", _accessories);
            return d;
        }
        set
        {
            System.Collections.IDictionary o = value as System.Collections.IDictionary;
            this.ID = SSTools.GetDictInt("id", o);
            _activeengine = SSTools.GetDictInt("Engine", o);
            _activewheel = SSTools.GetDictInt("Wheel", o);
            _activepaint = SSTools.GetDictInt("Paint", o);
            // A missing Fuel key means a full tank for the loaded engine, matching how the getter
            // leaves it out.
            if (o.Contains("Fuel"))
                _fuellevel = SSTools.GetDictFloat("Fuel", o);
            else
                _fuellevel = GetEngine(_activeengine).Tank;
            if (o.Contains("Accessories"))
            {
                // Each element is unboxed as long before narrowing to int, so the list must hold
                // boxed 64-bit integers. A shorter list fills only the first slots and keeps the
                // rest: three entries set slots 0 to 2 and leave 3 and 4 as they were.
                System.Collections.IList accessories = o["Accessories"] as System.Collections.IList;
                for (int i = 0; i < _accessories.Length; i++)
                {
                    if (i >= accessories.Count)
                        break;
                    _accessories[i] = (int)(long)accessories[i];
                }
            }
        }
    }

    /// <summary>
    /// Each Get(id) searches its cached child array in order and returns null when no part has that
    /// ID. The arrays are fetched again while empty. Mileage uses one fixed PlayerPrefs key. Fuel's
    /// setter keeps the float in _fuellevel but passes LocalPlayer a truncated int. Setting Owned
    /// to false only clears _owned, so the getter still follows LocalPlayer.IsItem.
    /// </summary>
    public int ActiveEngine { get { return _activeengine; } set { _activeengine = value; } }	public EngineProperties GetEngine()	{		return GetEngine(_activeengine);	}	public EngineProperties GetEngine(int id)	{		foreach (EngineProperties e in this.Engines)		{			if (e.ID == id)				return e;		}		return null;	}	public int Mileage	{		get		{			_mileage = PlayerPrefs.GetInt("Mileage", 0);			return _mileage;		}		set		{			_mileage = value;			PlayerPrefs.SetInt("Mileage", value);		}	}	public PaintProperties [] Paints	{		get		{			if (_paints == null || _paints.Length == 0)				_paints = this.GetComponentsInChildren<PaintProperties>();			return _paints;		}	}	public PaintProperties GetPaint()	{		return GetPaint(_activepaint);	}	public PaintProperties GetPaint(int id)	{		foreach (PaintProperties e in this.Paints)		{			if (e.ID == id)				return e;		}		return null;	}	public int ActivePaint { get { return _activepaint; } set { _activepaint = value; } }	public float Fuel	{		get { return LocalPlayer.Instance().Fuel; }		set		{			_fuellevel = value;			LocalPlayer.Instance().Fuel = (int)value;		}	}	public int ActiveWheel { get { return _activewheel; } set { _activewheel = value; } }	public WheelProperties[] Wheels	{		get		{			if (_wheels == null || _wheels.Length == 0)				_wheels = this.GetComponentsInChildren<WheelProperties>();			return _wheels;		}	}	public WheelProperties GetWheel()	{		return GetWheel(_activewheel);	}	public WheelProperties GetWheel(int id)	{		foreach (WheelProperties w in this.Wheels)		{			if (w.ID == id)				return w;		}		return null;	}	public EngineProperties[] Engines	{		get		{			if (_engines == null || _engines.Length == 0)				_engines = this.GetComponentsInChildren<EngineProperties>();			return _engines;		}	}	public bool Owned	{		get { return LocalPlayer.Instance().IsItem(ID); }		set		{			if (value)			{				LocalPlayer.Instance().AddItem(ID);			}			_owned = value;		}	}	public int DataIdx 	{ 		get { return _dataIdx; } 		set { _dataIdx = value; } 	}}
