/*
 * Runs the welcome menu: it keeps the local profile in step with the game server, shows the fuel
 * level, sells fuel and opens the other menu sheets. On the first fade-in, an unsaved profile goes
 * through SaveProfile, whose callback always calls Introduce; a saved profile goes straight to
 * Introduce. IntroduceCallback loads funds, jobs, fuel price, items, owned vehicles and purchases
 * into `_local` and `_data`, and may fetch a server save through CheckServerSaveGame. Buying fuel
 * goes OnBuyFuel (dialog), then OnBuyFuelCallback (pricing), then DoBuyFuel and OnBuyFuelComplete,
 * which change funds and fuel locally and persist with `_local.Save`.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class WelcomeSheet : CTSMenuSheet 
{
    public UILabel FuelLevel;
    public UIButton FuelBtn;

    public MenuSheet ProfileSheet;
	public CameraPathAnimator ProfileAnim;
	public CameraPathBezierAnimator ProfileAnim_;

    public MenuSheet OptionsSheet;
	public CameraPathAnimator OptionsAnim;
	public CameraPathBezierAnimator OptionsAnim_;
		
    public MenuSheet ShopSheet;
	public CameraPathAnimator ShopAnim;
	public CameraPathBezierAnimator ShopAnim_;

    public GarageSheet Garage;
	public CameraPathAnimator GarageAnim;
	public CameraPathBezierAnimator GarageAnim_;

    public SelectSaveSheet SelectSave;
	public MenuSheet Loadlevel;
    public ExitGameSheet ExitGame;
    public AudioClip StartEngine;
    public BuyFuelUI BuyFuel;
    public MessageUI Message;
    public RateUI Rate;
    public ControlsSheet Controls;

    /// <summary>
    /// Set in IntroduceCallback whatever the response was, so it marks that an introduce reply
    /// arrived, not that it succeeded.
    /// </summary>
    bool _introDone = false;
    /// <summary>
    /// Static, so it survives new instances of this sheet; only the first fade-in after start-up
    /// registers or introduces the profile.
    /// </summary>
    public static bool gbFirstTime = true;

    /// <summary>
    /// Funds are refreshed before the base activation runs, and the fuel label is refreshed
    /// afterwards for the currently selected vehicle.
    /// </summary>
    override public void ActivateSheet()
    {
        UpdateFunds();
        base.ActivateSheet();

        UpdateFuelUI(_data.GetVehicle(_local.VehicleID));
    }

    /// <summary>
    /// Asks the server for a save game tied to the profile's current save key; the reply is handled
    /// in GetSaveCallback.
    /// </summary>
    void CheckServerSaveGame()
    {
        var dict = new Dictionary<string, object>();

        dict.Add("id", _local.ActiveProfile.ID);
        dict.Add("device", string.Empty);
        dict.Add("savekey", _local.ActiveProfile.SaveKey);

        _api.SendRequest("/getsave/", dict, GetSaveCallback, null);
    }

    /// <summary>
    /// Fuel is applied straight away through OnBuyFuelComplete, which changes only local state.
    /// </summary>
    void DoBuyFuel(bool funds, int amount, int fuelprice)
    {
        var dict = new Dictionary<string, object>();

        dict.Add("id", _local.ActiveProfile.ID);
        dict.Add("vehicleid", _local.VehicleID);
        dict.Add("funds", funds);
        dict.Add("amount", amount);

       OnBuyFuelComplete(amount, fuelprice);
    }

    /// <summary>
    /// On success the stored save key is always replaced, but a save is loaded only when "save"
    /// holds a non-empty string. Once loaded, it is persisted and the garage respawns the vehicle
    /// it selects.
    /// </summary>
    void GetSaveCallback(APIResponse r)
    {
        if (r.IsResponseSuccess() == true)
        {
            _local.ActiveProfile.SaveKey = SSTools.GetDictString("savekey", r.Dict);

            var flags = SSTools.GetDictInt("flags", r.Dict);

            if (r.Dict.Contains("save") == true && string.IsNullOrEmpty(r.Dict["save"] as string) == false)
            {
                if (_local.LoadServerSave(r.Dict, _data, _api.Offset) == true)
                {
                    _local.Save(_data);
                    _manager.Notification.Add("Server save game loaded!", false);
                    Garage.SpawnVehicle(_local.VehicleID);
                }
                else
                {
                    _manager.Notification.Add("Unable to load server save game!", false);
                }
            }
        }
        else if (r.Error == "errNoAccess")
        {
            _manager.Notification.Add("Unable to access server save game", true);
        }
    }

    /// <summary>
    /// Sends the profile id and unique id with the device description; `_api.ResetDux` is called
    /// before the request is sent.
    /// </summary>
    void Introduce()
    {
        var dict = new Dictionary<string, object>();

        dict.Add("id", _local.ActiveProfile.ID);
        dict.Add("uniqueid", _local.ActiveProfile.UniqueId);
        dict.Add("device", string.Empty);
        dict.Add("description", SSTools.GetDeviceDescription());
		dict.Add("platform", 0);
        
        _api.ResetDux();
        _api.SendRequest("/introduce/", dict, IntroduceCallback, null);
    }

    /// <summary>
    /// Main sync point after login; on success, server values overwrite local funds, jobs, fuel
    /// price, ad value, token and profile flags.
    /// </summary>
    void IntroduceCallback(APIResponse r)
    {
        _introDone = true;
										    
        if (r.IsResponseSuccess() == true)
        {
            _local.Funds = SSTools.GetDictInt("funds", r.Dict);
            _local.Jobs = SSTools.GetDictInt("jobs", r.Dict);
			_local.FuelPrice = SSTools.GetDictFloat("fuelprice", r.Dict);
			_local.AdValue = SSTools.GetDictInt("advalue", r.Dict);
            _local.Token = SSTools.GetDictString("token", r.Dict);
            _local.ActiveProfile.StatSerial = SSTools.GetDictInt("statserial", r.Dict);
            _local.ActiveProfile.Secure = SSTools.GetDictBool("secure", r.Dict);
			
            // A save key that differs from the local one means the server may hold a newer save,
            // so that save is requested.
            if (SSTools.GetDictString("savekey", r.Dict) != _local.ActiveProfile.SaveKey)
            {
                CheckServerSaveGame();
            }

            // Set from UpdateActiveItems once the item list is rebuilt; it decides below whether
            // garage properties are reset.
            bool localize = false;
            if (r.Dict.Contains("items") == true)
            {
                _local.ClearItems();

				foreach (long id in r.Dict["items"] as IList)
				{
				    _local.AddItem((int)id);
				}

                localize = _data.UpdateActiveItems();
            }
			
            // Each vehicle entry is a list of [id, jobs, mileage] stored as longs, so each is
            // unboxed to long before narrowing to int.
            if (r.Dict.Contains("vehicles") == true)
            {
                var vehicles = r.Dict["vehicles"] as IList;
                var found = false;
                VehicleProperties first = null;

                foreach (var item in vehicles)
                {
                    var vehicle = item as IList;

                    var id = (int)(long)vehicle[0];
                    var jobs = (int)(long)vehicle[1];
                    var mileage = (int)(long)vehicle[2];
                    var vp = _data.GetVehicle(id);

                    if (id == _local.VehicleID)
                    {
                        found = true;
                    }

                    vp.Owned = true;
                    vp.Jobs = jobs;
                    vp.Mileage = mileage;

                    if (first == null)
                    {
                        first = vp;
                    }
                }

                // If the selected vehicle is not among the owned ones, the first listed vehicle
                // becomes active. For example, with a local VehicleID of 4 and server vehicles [2,
                // 7], vehicle 2 is selected, spawned and saved.
                if (found == false && first != null)
                {
                    _local.VehicleID = first.ID;
                    _local.Jobs = first.Jobs;
                    Garage.SpawnVehicle(_local.VehicleID);
                    _local.Save(_data);
                }
                else
                {
                    if (localize == true)
                    {
                        Garage.ResetProperties();
                        _local.Save(_data);
                    }
                }
            }

            // Purchases are cleared on every successful reply, so a reply with no "iap" key leaves
            // the list empty.
            _local.ClearIap();
            if (r.Dict.Contains("iap") == true)
            {
                foreach (string iap in r.Dict["iap"] as IList)
                {
                    _local.AddIap(iap);
                }
            }
			
			
           // An "info" key that is present but empty shows nothing; only a missing key shows the
           // connected message.
           if (r.Dict.Contains("info") == true)
            {
                var info = SSTools.GetDictString("info", r.Dict);

                if (string.IsNullOrEmpty(info) == false)
                {
                    foreach (var line in info.Split('\n'))
                    {
                        _manager.Notification.Add(line, true);
                    }
                }
            }
            else
            {
                _manager.Notification.Add("Connected to server!", true);
            }
            
            UpdateFunds();
            UpdateFuelUI(_data.GetVehicle(_local.VehicleID));
			
            // Rate if eligible
            if (_local.Rated == false && _local.Jobs >= 5)
            {
                Rate.Show(_local.AdValue, OnRateOk, () =>
                {
                    _local.Rated = true;
                    _local.Save(_data);
                });
            }
			
        }
        else if (r.Error == "errNoAccess")
        {
            // Clearing the id and unique id makes SaveProfile send neither, so a new profile is
            // requested; its callback then introduces again.
            _manager.Notification.Add("Profile authentication failed, damaged local save!", true);

            _local.ActiveProfile.ID = -1;
            _local.ActiveProfile.UniqueId = null;
            _local.ActiveProfile.Name = null;
            SaveProfile(_local.ActiveProfile);
        }
        else if (r.Error == "errNoProfile")
        {
            _manager.Notification.Add("Profile does not exist!", true);
            _local.ActiveProfile.ID = -1;
            _local.ActiveProfile.UniqueId = null;
            _local.ActiveProfile.Name = null;
            SaveProfile(_local.ActiveProfile);
        }
		else if (r.Error == "HTTP Error")
		{
			MessageManager.Instance.AddMessage("Connection to server failed!\nCheck your Internet connection, or try again later,\n\nCTS Team", "Info", null, null);
		}
        else
        {
            _manager.Notification.Add("Unable to authenticate profile!", true);
        }
    }

    /// <summary>
    /// `args` must be a boxed int, or the cast throws. Fuel is capped at the active engine's tank,
    /// then mirrored to LocalPlayer, shown and saved.
    /// </summary>
    public void OnAdFuelCallback(object args)
    {
        var vp = _data.GetVehicle(_local.VehicleID);
        vp.Fuel += (int)args;

        if (vp.Fuel > vp.GetEngine(vp.ActiveEngine).Tank)
        {
            vp.Fuel = vp.GetEngine(vp.ActiveEngine).Tank;
        }

        _manager.Notification.Add("Fuel added!", true);
        
        LocalPlayer.Instance().Fuel = (int)vp.Fuel;
        UpdateFuelUI(vp);

        _local.Save(_data);
    }

    /// <summary>
    /// Opens the purchase dialog with tank size, current fuel, fuel price and ad value; the dialog
    /// reports back through OnBuyFuelCallback.
    /// </summary>
    public void OnBuyFuel()
    {
        var vp = _data.GetVehicle(_local.VehicleID);
        var ep = vp.GetEngine(vp.ActiveEngine);
        BuyFuel.Show(ep.Tank, vp.Fuel, _local.FuelPrice, _local.AdValue, true);
    }
	
    /// <summary>
    /// The incoming fuel value is replaced by the whole litres, and the cost adds 5% to price per
    /// litre. For example, 20.7 litres at 2.0 gives 20 litres and 20 × 2.0 × 1.05 = 42.
    /// </summary>
    public void OnBuyFuelCallback(float litres, float fuel, float price)
    {
		print("litres= ="+ litres     +"  :  fuel"+fuel);
		fuel =(int)litres;
		price = (int)fuel* price*1.05f ;
        // Affordability is checked against LocalPlayer funds, not `_local.Funds`; if the check
        // fails, nothing happens.
        if (LocalPlayer.Instance().Funds>= price) 
		{
        DoBuyFuel(true, (int)fuel, (int)price);
		}
        
    }
    /// <summary>
    /// Funds never go below zero: with 30 funds and a price of 42, funds become 0. Fuel is then
    /// capped at the tank before LocalPlayer, the UI and the save are updated.
    /// </summary>
    void OnBuyFuelComplete(int amount,int price)
    {
      
		
        if (_local.Funds - price < 0) {
            _local.Funds = 0;
        }
        else {
          _local.Funds -= price;
        }
        var vp = _data.GetVehicle(_local.VehicleID);
        vp.Fuel += amount;
        if (vp.Fuel > vp.GetEngine(vp.ActiveEngine).Tank) {
            vp.Fuel = vp.GetEngine(vp.ActiveEngine).Tank;
        }

        _manager.Notification.Add("Fuel added!", true);
        LocalPlayer.Instance().Fuel = (int)vp.Fuel;
        LocalPlayer.Instance().Funds =_local.Funds;
           
        UpdateFuelUI(vp);
        UpdateFunds();
        _local.Save(_data);
    }


    void OnCancelFuelCallback()
    {
    }


	public void OnExitGame()
    {
        if (_manager.ActivateSheet(ExitGame, false, 0f))
        {
        }
    }

    public void OnFacebook()
    {
        StaticInterop.CallOpenFacebookProfile();
    }

    /// <summary>
    /// After the first visit, a later fade-in introduces again only when `_local.Online` is false.
    /// </summary>
    public override void OnFadeInCompleted()
    {
        base.OnFadeInCompleted();

        if (gbFirstTime == true)
        {
            // First time entering Welcome sheet
            gbFirstTime = false;

            if (_local.ActiveProfile.Saved == false)
            {
                // Save profile and jump to introduce
                SaveProfile(_local.ActiveProfile);
            }
            else
            {
                Introduce();
            }
        }
        else if (_local.Online == false)
        {
            Introduce();
        }
    }

    /// <summary>
    /// The sheet transition is given the garage camera path's duration, so the switch lasts as long
    /// as the camera move.
    /// </summary>
    public void OnGarage()
    {
        SheetPathManager._instance.NextSheet_ = Sheet.Garage;

        if (_manager.ActivateSheet(Garage, false, GarageAnim_.pathTime))
        {
        }
    }

    /// <summary>
    /// On success this follows the same save-or-introduce branch as the first fade-in, then shows
    /// each line of the returned text as a notification.
    /// </summary>
    void OnInfoCompleted(APIResponse r)
    {
        if (r.IsResponseSuccess() == true)
        {
            if (_local.ActiveProfile.Saved == false)
            {
                // Save profile and jump to introduce
                SaveProfile(_local.ActiveProfile);
            }
            else
            {
                Introduce();
            }

            var info = r.Data as string;

            if (string.IsNullOrEmpty(info) == false)
            {
                foreach (var line in info.Split('\n'))
                {
                    _manager.Notification.Add(line, true);
                }
            }
            else
            {
                _manager.Notification.Add("Connected to server!", true);
            }
        }
		else if (r.Error == "HTTP Error")
		{
			MessageManager.Instance.AddMessage("Connection to server failed!\nCheck your Internet connection, or try again later,\n\nCTS Team", "Info", null, null);
		}
        else
        {
            _manager.Notification.Add(r.Error, true);
        }
    }

    /// <summary>
    /// An interstitial is requested before moving to the options sheet, which opens with no
    /// transition delay.
    /// </summary>
    public void OnOptions()
    {
		CytarenSdk.Instance.ShowInterstitial();
		
        SheetPathManager._instance.NextSheet_ = Sheet.Option;

        if (_manager.ActivateSheet(OptionsSheet, false, 0f))
        {
        }
    }

    public void OnProfileChange()
    {
        SheetPathManager._instance.NextSheet_ = Sheet.Company;

        if (_manager.ActivateSheet(ProfileSheet, false, ProfileAnim_.pathTime))
        {
        }
    }

	/// <summary>
	/// A successful reply opens the store page and takes the funds the server returns. "errRated"
	/// means the rating was already counted, so the profile is only marked as rated.
	/// </summary>
	void OnRateOk()
	{
	    var dict = new Dictionary<string, object>();
        
        dict.Add("id", _local.ActiveProfile.ID);
        dict.Add("token", _local.Token);
        _api.SendRequest("/rate/", dict, r =>
		{
            if (r.IsResponseSuccess() == true)
            {
                StaticInterop.CallShowDetailStorePage();
                _local.Funds = SSTools.GetDictInt("funds", r.Dict);
                UpdateFunds();
                _local.Rated = true;
                _local.Save(_data);
            }
            else if (r.Error == "errRated")
            {
                _local.Rated = true;
                _local.Save(_data);
            }
            else
            {
                _manager.Notification.Add(r.Error, true);
            }
		}, null);
	}

    public void OnShop()
    {
        SheetPathManager._instance.NextSheet_ = Sheet.Shop;

        if (_manager.ActivateSheet(ShopSheet, false, ShopAnim_.pathTime))
        {
        }
    }

	public void OnStartGame()
	{
        StartPlayGame();
    }

    /// <summary>
    /// A profile with zero jobs is shown the controls sheet instead of loading the world; an
    /// interstitial is requested in both cases.
    /// </summary>
    public void StartPlayGame()
    {
    	if (_local.Jobs == 0)
    	{
    		// First time player
    		_manager.ActivateSheet(Controls, true, 0f);
    	}
    	else
    	{
    		// Load level
            NGUITools.PlaySound(StartEngine, 0.50f);
    		CTSGlobals.NextLevelName = "IW_World";
            _manager.ActivateSheet(Loadlevel, false, 0f);
    	}
		
		CytarenSdk.Instance.ShowInterstitial();
    }

    /// <summary>
    /// A unique id is sent only when one exists, and name and id only when the id is 0 or more. A
    /// reset profile (id -1, null unique id) therefore sends just the device fields.
    /// </summary>
    void SaveProfile(Profile pro)
    {
        var dict = new Dictionary<string, object>();

        if (string.IsNullOrEmpty(pro.UniqueId) == false)
        {
            dict.Add("uniqueid", pro.UniqueId);
        }
        
        dict.Add("description", SSTools.GetDeviceDescription());
        dict.Add("device", string.Empty);

        if (pro.ID >= 0)
        {
            dict.Add("name", pro.Name);
            dict.Add("id", pro.ID);
        }

        _api.SendRequest("/save/", dict, SaveProfileCallback, null);
    }

    /// <summary>
    /// On "name taken", "no access" and "no password" the profile still takes the server's id, name
    /// and unique id and is marked saved. Introduce is called at the end on every path, including
    /// unknown errors.
    /// </summary>
    void SaveProfileCallback(APIResponse r)
    {
		if (r.IsResponseSuccess() == true)
		{
			_local.ActiveProfile.Saved = true;
			_local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
			_local.ActiveProfile.Name = r.Dict["name"] as string;
			_local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
			_local.ActiveProfile.SaveKey = SSTools.GetDictString("savekey", r.Dict);
			_local.Save(_data);

			_manager.Notification.Add("Saved", false);
		}
		else if (r.Error == "errNameNotAvailable")
		{
			_manager.Notification.Add("Sorry '" + _local.ActiveProfile.Name + "' is taken!", false);
			_local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
			_local.ActiveProfile.Name = r.Dict["name"] as string;
			_local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
			_local.ActiveProfile.Saved = true;
			_local.Save(_data);
		}
		else if (r.Error == "errNoAccess")
		{
			_manager.Notification.Add("Profile not available!", true);
			_local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
			_local.ActiveProfile.Name = r.Dict["name"] as string;
			_local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
			_local.ActiveProfile.Saved = true;
			_local.Save(_data);
		}
		else if (r.Error == "errNoPassword")
		{
			_manager.Notification.Add("Enter password for profile!", true);
			_local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
			_local.ActiveProfile.Name = r.Dict["name"] as string;
			_local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
			_local.ActiveProfile.Saved = true;
			_local.Save(_data);
		}
		else
		{
			// Unknown error from server; notify user
			_manager.Notification.Add(r.Error, true);
		}

        Introduce();
    }

    /// <summary>
    /// Level is the rounded percentage of the tank, capped at 100: 30 litres in an 80-litre tank
    /// gives 37.5, rounded to 38, which is shown in yellow. Above 50 is white, 26 to 50 yellow, 25
    /// or less red; a null vehicle leaves the UI unchanged.
    /// </summary>
    void UpdateFuelUI(VehicleProperties vp)
    {
        if (vp != null)
        {
            var ep = vp.GetEngine(vp.ActiveEngine);

            LocalPlayer.Instance().Fuel = (int)vp.Fuel;

            var level = Mathf.RoundToInt((vp.Fuel * 100f) / ep.Tank);
            if (level > 100) level = 100;
            
            FuelLevel.text = level.ToString() + "%";

            if (level > 50)
            {
                FuelLevel.color = Color.white;
                FuelBtn.defaultColor = Color.white;
            }
            else if (level > 25)
            {
                FuelLevel.color = Color.yellow;
                FuelBtn.defaultColor = Color.yellow;
            }
            else
            {
                FuelLevel.color = Color.red;
                FuelBtn.defaultColor = Color.red;
            }
        }
    }
}
