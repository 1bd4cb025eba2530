/*
 * Wraps a caller-supplied stats dictionary, storing integer stats as value times 31 and reading
 * them back divided by 31, while fuel stays unscaled. StatDict builds a separate dictionary with
 * that scaling undone.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

public class Stats
{
    /// <summary>
    /// Keeps the reference the constructor was given, so every write through this class changes the
    /// caller's dictionary too.
    /// </summary>
    private IDictionary _dict;

    public Stats(IDictionary dict)
    {
        _dict = dict;
    }

    public IDictionary Dict
    {
        get
        {
            return _dict;
        }
    }

    /// <summary>
    /// Setting 5 stores 155 under "distance", and reading 155 returns 5. Jobs, PlayTime and
    /// VehicleId use the same scheme.
    /// </summary>
    public int Distance
    {
        get
        {
            return SSTools.GetDictInt("distance", _dict) / 31;
        }

        set
        {
            _dict["distance"] = value * 31;
        }
    }

    public float Fuel
    {
        get
        {
            return SSTools.GetDictFloat("fuel", _dict);
        }

        set
        {
            _dict["fuel"] = value;
        }
    }

    public int Jobs
    {
        get
        {
            return SSTools.GetDictInt("jobs", _dict) / 31;
        }

        set
        {
            _dict["jobs"] = value * 31;
        }
    }

    public int PlayTime
    {
        get
        {
            return SSTools.GetDictInt("time", _dict) / 31;
        }

        set
        {
            _dict["time"] = value * 31;
        }
    }

    public IDictionary StatDict
    {
        get
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            foreach (string str in _dict.Keys)
            {
                object obj = _dict[str];
                // Every int or long value is divided by 31, whatever its key, and a long is cast
                // to int first. Other types, such as the fuel float, are copied unchanged.
                if (obj.GetType() == typeof(long))
                {
                    dictionary.Add(str, (int)(long)obj / 31);
                }
                else if (obj.GetType() == typeof(int))
                {
                    dictionary.Add(str, (int)obj / 31);
                }
                else
                {
                    dictionary.Add(str, obj);
                }
            }
            return dictionary;
        }
    }

    public int VehicleId
    {
        get
        {
            return SSTools.GetDictInt("vid", _dict) / 31;
        }

        set
        {
            _dict["vid"] = value * 31;
        }
    }
}
