/*
 * Wraps a loosely typed dictionary of profile data, reading and writing each value under a fixed
 * string key so the dictionary itself stays the stored form. The pending purchase and stats lists
 * are created on first use, and the Stats wrappers it hands out share dictionaries held in that
 * list.
 */
using System.Collections.Generic;

public class Profile
{
	private System.Collections.IDictionary _dict;

	public Profile(System.Collections.IDictionary dict)
	{
		_dict = dict;
	}

    /// <summary>
    /// Creates the "pending" list on first use; duplicates are not checked.
    /// </summary>
    public void AddPendingPurchase(string id)
    {
        if (!_dict.Contains("pending"))
            _dict.Add("pending", new List<string>());
        (_dict["pending"] as System.Collections.IList).Add(id);
    }

    /// <summary>
    /// The new dictionary is added to the list before it is wrapped, so values set through the
    /// returned Stats are kept in the profile.
    /// </summary>
    public Stats AddStats()
    {
        var d = new Dictionary<string, object>();
        Stats.Add(d);
        return new Stats(d);
    }

	public System.Collections.IDictionary Dict { get { return _dict; } }
	public int ID { get { return SSTools.GetDictInt("id", _dict); } set { _dict["id"] = value; } }

    /// <summary>
    /// Returns null rather than an empty list when nothing is pending, since RemovePendingPurchase
    /// deletes the key once the list empties.
    /// </summary>
    public System.Collections.IList GetAllPendingPurchases()
    {
        if (_dict.Contains("pending"))
            return _dict["pending"] as System.Collections.IList;
        return null;
    }

    /// <summary>
    /// Returns a copy of the last set of added stats
    /// </summary>
    public Stats GetNextStats()
    {
        var list = Stats;
        if (list.Count > 0)
            return new Stats(list[list.Count-1] as System.Collections.IDictionary);
        return null;
    }

	public string Name
	{
		get { return _dict["name"] as string; }
		set { _dict["name"] = value; }
	}

    public void RemovePendingPurchase(string id)
    {
        if (_dict.Contains("pending"))
        {
            var list = _dict["pending"] as System.Collections.IList;
            list.Remove(id);
            // Also drops the "_beta" variant of the id, then removes the key when no ids remain.
            list.Remove(id+"_beta");
            if (list.Count == 0)
                _dict.Remove("pending");
        }
    }

    /// <summary>
    /// Matches the stored entry against s.Dict, which works for wrappers made by AddStats because
    /// they share the list's dictionary.
    /// </summary>
    public void RemoveStats(Stats s)
    {
        if (_dict.Contains("stats"))
        {
            (_dict["stats"] as System.Collections.IList).Remove(s.Dict);
        }
    }

	/// <summary>
	/// Stored as 1 or 0 so it stays numeric in the dictionary.
	/// </summary>
	public bool Saved
	{
		get { return SSTools.GetDictInt("saved", _dict) != 0; }
		set { _dict["saved"] = value ? 1 : 0; }
	}

	public string SaveKey
	{
		get { return _dict["savekey"] as string; }
		set { _dict["savekey"] = value; }
	}

    /// <summary>
    /// Held on this object only, not in the dictionary, so it is not part of the stored data.
    /// </summary>
    public bool Secure { get; set; }

    /// <summary>
    /// Reading creates an empty "stats" list if none exists, so the getter changes the dictionary.
    /// </summary>
    public System.Collections.IList Stats
    {
        get
        {
            if (!_dict.Contains("stats"))
                _dict["stats"] = new List<object>();
            return _dict["stats"] as System.Collections.IList;
        }
        set { _dict["stats"] = value; }
    }
    public int StatSerial { get { return SSTools.GetDictInt("statserial",_dict); } set { _dict["statserial"] = value; } }

	public string UniqueId
	{
		get { return _dict["uniqueid"] as string; }
		set { _dict["uniqueid"] = value; }
	}
}
