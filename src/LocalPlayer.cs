/*
 * Holds the player's settings, owned items, purchase records and profile as one lazily created
 * instance, and persists them through PlayerPrefs. Save turns the settings, the profile and the
 * game data into one JSON string under "save", and writes the owned item ids separately under
 * "MenuData". Loading reverses this: locally through Load and then LoadItemsAndGameData, or from a
 * server response whose MD5 hash must match. Funds, fuel and distance use, and used destinations
 * skip the JSON and read or write their own PlayerPrefs keys on each access. GetSaveForServer
 * produces the same JSON as Save, minus the profile.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSONSS;

public class LocalPlayer
{
	/// <summary>
	/// The menu's Start sets this after the first load, so later menu loads in the same process
	/// skip reading the save.
	/// </summary>
	public bool SaveGameLoaded = false;
	public string SaveGameVersion;
	public GearboxType Gearbox;
	public int VehicleID = 3;
	public int DriveCam = 2;
	public InputMode InputMode = InputMode.eTilt;
	public float SoundFxVolume = 1.0f;
	public float MusicVolume = 1.0f;
	public CTSQuality GameQuality;
	public bool Traffic = true;
	public bool RealGameplay = false;
	public string Spawn = "8_7 IWWest";
	public bool Rated = false;
	public bool LoadAdOnLevelLoad = false;
	public int AdConf = 0;
	public string Token;
	
	
	/// <summary>
	/// This is only the fallback for the Funds getter; once "Funds" has been written to
	/// PlayerPrefs, the stored value wins.
	/// </summary>
	public int _funds = 100;
	protected Profile _activeProfile;
	/// <summary>
	/// Only the keys matter here, and every value is true; Save writes these ids to "MenuData".
	/// </summary>
	protected Dictionary<int,bool> _items = new Dictionary<int,bool>();
	protected Dictionary<string,bool> _iaps = new Dictionary<string,bool>();
	
	public int Jobs;
	public int Fuel = 100;
	public float FuelPrice = 1.0f; 
	public int AdValue = 70;
	
	private string MenuData;
	
	private List<int> _usedDestinations = new List<int>();
	
	private static LocalPlayer _instance;
	
	/// <summary>
	/// Only Instance calls this. The profile starts as a placeholder with id -1, and
	/// SyncronizeStats sends nothing while the id is not positive.
	/// </summary>
	private LocalPlayer()
	{
		_activeProfile = CreateNewProfile();
	}
	
	/// <summary>
	/// Each get parses the stored string again and overwrites the cached field. With nothing
	/// stored, the default "0" yields the list [0].
	/// </summary>
	public List<int> UsedDestinations 
	{ 
		get
		{
			string Str = PlayerPrefs.GetString("Used_destion_i","0");
			_usedDestinations = stringToList(Str);
			return _usedDestinations;
		}
		set
		{ 	
			_usedDestinations = value;
			string Str = listToString( value );
			// A list of 49 or more entries is stored as an empty string, so the next get returns
			// an empty list and the history restarts.
			if( value.Count < 49 )
			{
				PlayerPrefs.SetString("Used_destion_i",Str);
			}
			else
			{
				PlayerPrefs.SetString("Used_destion_i", string.Empty);
			}
		}
	}
	/// <summary>
	/// Joins with commas and no trailing separator: [4, 12, 9] gives "4,12,9", an empty list gives
	/// an empty string, and null gives null.
	/// </summary>
	public string listToString(List<int> list)
    {
        if (list == null)
            return null;
 
        string result = string.Empty;
		bool first = true;
        foreach (int i in list)
        {
            string s = i.ToString();
            if (first)
			{
                first = false;
				result = s;
			}
            else
            {
                s = "," + s;
                result = result + s;
            }
        }
 
        return result;
    }
	
	/// <summary>
	/// Inverse of listToString: "4,12,9" gives [4, 12, 9] and an empty string gives an empty list.
	/// int.Parse throws on any piece that is not an integer.
	/// </summary>
	private List<int> stringToList(string strs)
	{
		List<int> result = new List<int>();
		if( strs == string.Empty )
		{
			return result;
		}
		string[] listItems = strs.Split(',');
    	for (int i = 0; i < listItems.Length; i++)
   		{
      		result.Add(int.Parse(listItems[i]));
		}    
        return result;
	}
	
	
	public Profile ActiveProfile 
	{ 
		get{
			return _activeProfile;
		}
		set{
			_activeProfile = value;
		}
	}
	
	public void AddIap(string iapid)
	{
		if( !_iaps.ContainsKey(iapid) )
			_iaps.Add(iapid,true);
	}
	
	public void AddItem(int id)
	{
		if( !IsItem(id) )
			_items.Add(id, true);
	}
	
	public void ClearIap()
	{
		_iaps.Clear();
	}
	
	public void ClearItems()
	{
		_items.Clear();
	}
	
	public Profile CreateNewProfile()
	{
		Dictionary<string,object> prop = new Dictionary<string, object>();
		prop.Add("name", "Cargo Company Inc.");
		prop.Add("id", -1);
		prop.Add("token", "");
		return new Profile(prop);
	}
	
	public string GetSaveForServer(GameDataProperties gdp)
	{
		Dictionary<string,object> saveData = PrepareSaveData(gdp);
		if( saveData.ContainsKey("Profile") )
			saveData.Remove("Profile");
		return MiniJSONSS.Json.Serialize(saveData);	
	}
	
	/// <summary>
	/// The data is wrapped by offset on both sides before hashing. LoadServerSave checks its "ss"
	/// field against this same formula with the key "SS".
	/// </summary>
	public static string GetSaveSerial(string s, string key, string offset)
	{
		return SSTools.GetBase64(SSTools.GetMD5(offset+key+s+offset));
	}
	
	/// <summary>
	/// Created on the first call and then reused, so the state outlives any single scene.
	/// </summary>
	public static LocalPlayer Instance()
	{
		if( _instance == null )
			_instance = new LocalPlayer();
		return _instance;
	}
	
	/// <summary>
	/// Ads are on unless either of the two ad-removal purchase ids has been recorded through
	/// AddIap.
	/// </summary>
	public bool IsAds()
	{
		return (!IsIap("com.jallerel.cargotruckstycoon.adsremoved") && !IsIap("com.jallerel.cargotruckstycoon.adsremoved2") );
	}
	
	public bool IsIap(string iapid)
	{
		return _iaps.ContainsKey(iapid);
	}
	
	public bool IsItem(int id)
	{
		return _items.ContainsKey(id);
	}
		
	/// <summary>
	/// With no save this returns a new non-null object, so Start goes on to call
	/// LoadItemsAndGameData. It returns null when the save has no GameData. The cast below throws if
	/// the save is not a JSON object.
	/// </summary>
	public object Load()
	{
		string str = PlayerPrefs.GetString("save", string.Empty);
		if( str == string.Empty )
		{
			return new object();
		}
			
		// Fuel comes from its own key, which Save writes next to the JSON.
		Fuel = PlayerPrefs.GetInt("Fuel",100);
		
		Dictionary<string,object> sd = (Dictionary<string,object>)MiniJSONSS.Json.Deserialize( str );
		
		SaveGameVersion = SSTools.GetDictString("Version",sd);
		MusicVolume = SSTools.GetDictFloat("MusicVolume",sd);
		SoundFxVolume = SSTools.GetDictFloat("SoundFxVolume",sd);
		VehicleID = SSTools.GetDictInt("VehicleID", sd);
		// PrepareSaveData stores enums as their int values, and they are cast back here.
		InputMode = (InputMode)SSTools.GetDictInt("InputMode", sd);
		Gearbox = (GearboxType)SSTools.GetDictInt("Gearbox",sd);
		GameQuality = (CTSQuality)SSTools.GetDictInt("Quality",sd);
		Spawn = SSTools.GetDictString("Spawn",sd);
		int rr = SSTools.GetDictInt("Rated",sd);
		Rated = ( rr == 1 );
		// A save without the key keeps the current value, which is true by default.
		if( sd.ContainsKey("Traffic") )
		{
			rr = SSTools.GetDictInt("Traffic",sd);
			Traffic = ( rr == 1 );
		}
		DriveCam = SSTools.GetDictInt("DriveCam",sd);
		
		if( sd.ContainsKey("Profile") )
		{
			_activeProfile = new Profile(sd["Profile"] as IDictionary );
		}

		if( sd.ContainsKey("GameData") )
		{
			return sd["GameData"];
		}
		return null;
	}
	
	/// <summary>
	/// JSON object keys are strings, so {"5":true} in "MenuData" becomes item 5. Returns false when
	/// there is no "save" key, which Start treats as a fresh start.
	/// </summary>
	public bool LoadItemsAndGameData(GameDataProperties gdp)
	{
		if ( !PlayerPrefs.HasKey ("save") )
		{
			return false;
		}
		string str = PlayerPrefs.GetString ("save");
		Dictionary<string, object> storedItems = MiniJSONSS.Json.Deserialize( PlayerPrefs.GetString ("MenuData") ) as Dictionary<string, object>;
		Dictionary<int, bool> values = new Dictionary<int, bool>();
		foreach( string key in storedItems.Keys )
		{
			values.Add(int.Parse( key ), true);
		}
		_items = values;
		
		return LoadFromString(str,gdp);
	}
	
	/// <summary>
	/// Unlike Load, this puts GameData into gdp rather than returning it. It returns false only
	/// when the text is not a JSON object.
	/// </summary>
	private bool LoadFromString(string data, GameDataProperties gdp) 
	{	
		object obj = MiniJSONSS.Json.Deserialize( data );
		Dictionary<string,object> sd = obj as Dictionary<string,object>;
		if( sd == null )
			return false;
		
		SaveGameVersion = SSTools.GetDictString("Version",sd);
		MusicVolume = SSTools.GetDictFloat("MusicVolume",sd);
		SoundFxVolume = SSTools.GetDictFloat("SoundFxVolume",sd);
		VehicleID = SSTools.GetDictInt("VehicleID", sd);
		InputMode = (InputMode)SSTools.GetDictInt("InputMode", sd);
		Gearbox = (GearboxType)SSTools.GetDictInt("Gearbox",sd);
		GameQuality = (CTSQuality)SSTools.GetDictInt("Quality",sd);
		Spawn = SSTools.GetDictString("Spawn",sd);
		int r = SSTools.GetDictInt("Rated",sd);
		Rated = ( r == 1 );
		if( sd.ContainsKey("Traffic") )
		{
			r = SSTools.GetDictInt("Traffic",sd);
			Traffic = ( r == 1 );
		}
		DriveCam = SSTools.GetDictInt("DriveCam",sd);
		
		if( sd.ContainsKey("Profile") )
		{
			_activeProfile = new Profile(sd["Profile"] as IDictionary );
		}

		if( sd.ContainsKey("GameData") )
		{
			gdp.Data = sd["GameData"];
		}
		return true;
	}
	
	/// <summary>
	/// The save is accepted only if "save" is non-empty and "ss" matches the hash built with this
	/// offset. On a match, "savekey" becomes the profile's SaveKey before parsing.
	/// </summary>
	public bool LoadServerSave(IDictionary data, GameDataProperties gdp, string offset)
	{
		string saveStr = data["save"] as string;
		if(! string.IsNullOrEmpty(saveStr) )
		{
			string serial = data["savekey"] as string;
			string ss = data["ss"] as string;
			byte[] bb = SSTools.GetBytes(saveStr);
			saveStr = System.Text.Encoding.UTF8.GetString(bb, 0, bb.Length);
			if( ss == SSTools.GetBase64(SSTools.GetMD5(offset+"SS"+saveStr+offset)) )
			{
				ActiveProfile.SaveKey = serial;
				return LoadFromString(saveStr,gdp);
			}
		}
		return false;
	}
	
	public bool IsLightTruck
	{
		get
			{
				// Only vehicle ids 2, 4 and 6 count, so the default id 3 gives false.
				List<int> vehicles = new List<int>(){2,4,6};
				return vehicles.Contains(VehicleID);
			}
	}
		
	private void onTransactionsRestored(bool success)
	{
	}
		
	/// <summary>
	/// These key names must match the ones read back in Load and LoadFromString.
	/// </summary>
	private Dictionary<string, object> PrepareSaveData(GameDataProperties gdp)
	{
		Dictionary<string,object> data = new Dictionary<string, object>();
		data.Add("Version",CTSGlobals.VERSION);
		data.Add("MusicVolume",this.MusicVolume);
		data.Add("SoundFxVolume",this.SoundFxVolume);
		data.Add("VehicleID",VehicleID);
		data.Add("InputMode",(int)InputMode);
		data.Add("Quality",(int)GameQuality);
		data.Add("Gearbox",(int)Gearbox);
		data.Add("Spawn",Spawn);
		data.Add("Rated",Rated ? 1 : 0);
		data.Add("DriveCam",DriveCam);
		data.Add("Traffic",Traffic ? 1: 0);
		data.Add("Profile",this._activeProfile.Dict);
		data.Add("GameData",gdp.Data);
		return data;
	}
	
	/// <summary>
	/// The setter writes through to PlayerPrefs at once. The getter falls back to _funds (100 at
	/// start) only when nothing is stored.
	/// </summary>
	public int Funds
	{
		set
		{
			this._funds = value;
			PlayerPrefs.SetInt("Funds",_funds);
		}
		
		get
		{
			return PlayerPrefs.GetInt("Funds", this._funds);
		}
		
	}
	
	public void RemoveItem(int id)
	{
		if( IsItem(id) )
			_items.Remove(id);
	}
	
	private int Distance_use;
	/// <summary>
	/// Reads and writes PlayerPrefs on every access, with 0 as the default. Fuel_Use below works
	/// the same way. The backing field only keeps the last read.
	/// </summary>
	public int Distance_Use 
	{ 
		get
		{
			 Distance_use = PlayerPrefs.GetInt("Distance_use",0);
			
			return Distance_use;
		}
		set 
		{ 
			
			
			PlayerPrefs.SetInt("Distance_use",value);
		}
	}
	private float Fuel_use;
	public float Fuel_Use 
	{ 
		get
		{
			
			 Fuel_use = PlayerPrefs.GetFloat("Fuel_use",0);
			return Fuel_use;
		}
		set 
		{ 
			
			PlayerPrefs.SetFloat("Fuel_use",value);
		}
	}
	/// <summary>
	/// Stores the current job under fixed keys, with the bool as 1 or 0; none of this enters the
	/// JSON save.
	/// </summary>
	public void SaveJobs( int jobID, int jobCargoID, string jobPickup, string jobDes, bool jobLightT, int jobCargoType ){
		PlayerPrefs.SetInt("JobID",jobID);
		PlayerPrefs.SetInt("JobCargoID",jobCargoID);
		PlayerPrefs.SetString("JobPickup",jobPickup);
		PlayerPrefs.SetString("JobDes",jobDes);
		PlayerPrefs.SetInt("JobLightT",(jobLightT) ? 1:0);
		PlayerPrefs.SetInt("JobCargoType",jobCargoType);
	}
	
	/// <summary>
	/// Online means only that a token is held.
	/// </summary>
	public bool Online
	{
		get
		{
			return !string.IsNullOrEmpty(Token);
		}
	}
	
	public void Save(GameDataProperties gdp)
	{
		Dictionary<string,object> saveData = PrepareSaveData(gdp);
		string val = MiniJSONSS.Json.Serialize(saveData);
		
		
		
		// Dictionary<int,bool> keys serialize as JSON strings, which LoadItemsAndGameData turns back
		// into ints.
		this.MenuData = MiniJSONSS.Json.Serialize(_items);
		
		PlayerPrefs.SetString("MenuData", MenuData);
		// "MenuData" is written even if serialization gives null. The main save, fuel and unique
		// id are written only on success, followed by PlayerPrefs.Save to flush them to disk.
		if (val != null)
		{
			PlayerPrefs.SetString("save", val);
			PlayerPrefs.SetInt("Fuel",Fuel);
				PlayerPrefs.SetString("uniqueid",ActiveProfile.UniqueId);
			
				
			PlayerPrefs.Save();
		}
	}
	
}
