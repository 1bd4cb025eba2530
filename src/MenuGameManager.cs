/*
 * Runs the main menu: it finds or creates the shared game data object, loads the local save once
 * per process, initializes every sheet and spawns the current vehicle. It subscribes to Unibill
 * purchase events and forwards completed purchases and restores to the server through APIManager.
 * The server's answer then updates funds, items, vehicles and purchase records before saving. When
 * Start runs again after the save is loaded, a timer sends queued stats batches one at a time. The
 * first sheet appears five frames after the first Update.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using unibill;

public class MenuGameManager : MonoBehaviour 
{
	
	public GameObject GameDataPrefab;	
	public MenuSheetManager SheetManager;
	public GameObject Sheets;
	
	public WelcomeSheet WelcomeSheet;
	public GarageSheet GarageSheet;
	
	public Light MainLight;
	
	private vp_Timer _syncStatsTimer;
	private MenuSheet _firstSheet;
	private bool _initialized = false;
	private int _initFrame = -1;
	private bool _synciap = false;
	
	private APIManager _api;
	private GameDataProperties _data;
	private LocalPlayer _local;

		
	void Awake()
	{
		// An existing object with this name is reused, so the prefab is not instantiated a second
		// time.
		GameObject data = GameObject.Find("_GameData_");
		if( data == null )
		{
			data = Instantiate(GameDataPrefab) as GameObject;
			data.name = "_GameData_";
		}
		_data = data.GetComponent<GameDataProperties>();
		
		// When the longer side divided by the shorter is below 1.5 the field of view is widened to
		// 75: 4:3 gives 1.33 and is widened, while 16:9 gives 1.78 and keeps the camera's value.
		if(Screen.width > Screen.height)
		{
			if((float)Screen.width / Screen.height < 1.5f)
			{
				Camera.main.fieldOfView = 75;
			}
		}
		else
		{
			if((float)Screen.height / Screen.width < 1.5f)
			{
				Camera.main.fieldOfView = 75;
			}
		}
	}

	void OnApplicationPause(bool pauseState)
	{
	}
	
	void OnDestroy()
	{
		// The Unibill events are static, so the handlers are removed here or they would keep
		// pointing at this destroyed manager.
		Unibiller.onPurchaseComplete -= OnPurchaseComplete;
		Unibiller.onPurchaseFailed -= OnPurchaseFailed;
		Unibiller.onTransactionsRestored -= OnTransactionsRestored;
		SheetManager.Notification.CancelActiveMessage(true);
		if( _syncStatsTimer != null )
		{
			_syncStatsTimer.Cancel();
			_syncStatsTimer = null;
		}
	}
	
	void OnIAPServerCompleted(APIResponse r)
	{
		// A receipt error drops the pending purchase and saves; other errors show a message
		// instead. Every failure then shows the error code as a notification.
		if( !r.IsResponseSuccess() )
		{
			if( r.Error == "errIAPReceipt" )
			{
				_local.ActiveProfile.RemovePendingPurchase(SSTools.GetDictString("iapid",r.Dict));
				_local.Save(_data);
			}
			else
			{
				if( r.Error == "errIAPUsed" )
				{
					MessageManager.Instance.AddMessage("This purchase is used by another account!\nYou can retrieve your account from 'Company' menu. If it does not work please contact us at support@game-support.example!\n\nCTS Team", "Info");				
				}
				else
				{
					MessageManager.Instance.AddMessage("Sorry, there has been a problem to receive your purchase. Don't worrie, make sure you are connected to Insternet & restart the game! For more info please write to support@game-support.example\n\nCTS Team", "Info");
				}
				
			}
			SheetManager.Notification.Add(r.Error, true);
			return;
		}
		string iapid = SSTools.GetDictString("iapid",r.Dict);
		_local.AddIap(iapid);
		_local.ActiveProfile.RemovePendingPurchase(iapid);
		
		// The funds figure from the server replaces the local one.
		_local.Funds = SSTools.GetDictInt("funds",r.Dict);
		_local.Save(_data);
		CTSMenuSheet ms = SheetManager.ActiveSheet as CTSMenuSheet;
		if( r.Dict.Contains("items") )
		{
			_local.ClearItems();
			// MiniJSON gives integers as long, which is why the value is cast twice. The server's
			// list replaces the owned items.
			foreach(object item in r.Dict["items"] as IList )
			{
				int iid = (int)(long)item;
				_local.AddItem(iid);
			}
		}
		if( r.Dict.Contains("vehicles") )
		{
			foreach(object item in r.Dict["vehicles"] as IList )
			{
				VehicleProperties vp = _data.GetVehicle((int)(long)item);
				if( vp != null )
				{
					vp.Owned = true;
				}
			}
		}
		if( !_local.ActiveProfile.Secure )
		{
			MessageManager.Instance.AddMessage("Thank You!\nTo protect your purchase we recommend that you add password to your account.\nFrom main menu go to 'Company' submenu.\n\n CTS Team", "Info");
		}
		else
		{
			SheetManager.Notification.Add("Thank you!\nPurchase Successful!", true);
		}
		
		if( ms != null )
		{
			ms.UpdateFunds();
			ms.OnBuyIAPCompleted(r);
		}
	}
	
	void OnPurchaseComplete(string iapid, string receipt)
	{
		Dictionary<string, object> data = IAPRequest();
		data.Add("iapid", iapid);
		data.Add("receipt", receipt);
		_api.SendRequest("/iap/", data, OnIAPServerCompleted);
	}
	
	void OnPurchaseFailed()
	{
		SheetManager.Notification.Add("Transaction failed, please try again later!", false);
	}
	
	void OnTransactionsRestored()
	{
		_api.SendRequest("/restore/", IAPRequest(), OnIAPRefundedCompleted);
	}
	
	/// <summary>
	/// The shared body for "/iap/" and "/restore/" requests: the profile id and the session token.
	/// </summary>
	Dictionary<string, object> IAPRequest()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("id", _local.ActiveProfile.ID);
		data.Add("token", _local.Token);
		return data;
	}
	
	/// <summary>
	/// In a restore response, "items" replaces the owned ids, and UpdateActiveItems tells whether
	/// the garage needs a reset. Each entry in "vehicles" is a list of id, jobs and mileage.
	/// </summary>
	void OnIAPRefundedCompleted(APIResponse r)
	{
		if( !r.IsResponseSuccess() )
		{
			SheetManager.Notification.Add(r.Error, true);
			return;
		}
		
		CTSMenuSheet ms = SheetManager.ActiveSheet as CTSMenuSheet;
		bool resetVehicle = false;
		if( r.Dict.Contains("items") )
		{
			_local.ClearItems();
			foreach(object item in r.Dict["items"] as IList )
			{
				int iid = (int)(long)item;
				_local.AddItem(iid);
			}
			resetVehicle = _data.UpdateActiveItems();
		}
		if( r.Dict.Contains("vehicles") )
		{
			bool currentActive = false;
			IList vehicles = r.Dict["vehicles"] as IList;
			VehicleProperties first = null;
			foreach(object item in vehicles )
			{
				IList vehicle = item as IList;
				int vid = (int)(long)vehicle[0];
				int vJobs = (int)(long)vehicle[1];
				int vMiles = (int)(long)vehicle[2];
				VehicleProperties vp = _data.GetVehicle(vid);
				if( vid == _local.VehicleID )
				{
					currentActive = true;
				}
				vp.Owned = true;
				vp.Jobs = vJobs;
				vp.Mileage = vMiles;
				if( first == null )
				{
					first = vp;
				}
			
			}
			// If the current vehicle is not among those restored, the first one returned becomes
			// current and is spawned. Otherwise the garage is reset only when the item update
			// asked for it.
			if( !currentActive && first != null )
			{
				_local.VehicleID = first.ID;
				_local.Jobs = first.Jobs;
				GarageSheet.SpawnVehicle(_local.VehicleID);
			}
			else
			if( resetVehicle )
			{
				GarageSheet.ResetProperties();
			}
		}
		// Purchase records are always cleared, so a response without "iap" leaves none.
		_local.ClearIap();
		if( r.Dict.Contains("iap") )
		{
			foreach(object item in r.Dict["iap"] as IList )
			{
				_local.AddIap((string)item);
			}
		}
		
		if( ms != null )
		{
			ms.OnBuyIAPCompleted(r);
		}
	}

	void Start()
	{
		bool newgame = false;
		bool reset = false;
		_local = LocalPlayer.Instance();
		_api = gameObject.GetComponent<APIManager>();
		Unibiller.onPurchaseComplete += OnPurchaseComplete;
		Unibiller.onPurchaseFailed += OnPurchaseFailed;
		Unibiller.onTransactionsRestored += OnTransactionsRestored;
		
		MenuSheet[] sheets = Sheets.GetComponentsInChildren<MenuSheet>(true);
		
		// Only the first Start in the process reads the save, because the flag lives on the
		// singleton.
		if( !_local.SaveGameLoaded )
		{
			object savedData = _local.Load();
			if( savedData == null )
			{
			}
			else
			{
				// A missing "save" key makes this false, so a fresh install lands here. Quality is
				// then chosen from the memory check, and the default vehicle is marked owned.
				if( !_local.LoadItemsAndGameData(_data) )
				{
					Debug.Log("Unable to load saved data!");
					// Adjust if the CPU GPU is too slow
					if( CTSGlobals.IsLowMemory() )
					{
						_local.GameQuality = CTSQuality.eLow;
						_local.Traffic = false;
						QualitySettings.SetQualityLevel(0,true);
					}
					else
					{
						QualitySettings.SetQualityLevel(1,true);
					}

					VehicleProperties vp = _data.GetVehicle(_local.VehicleID);
					if( vp != null )
						vp.Owned = true;
					reset = true;
				}
			}
			newgame = true;
			_local.SaveGameLoaded = true;
		}
		_local.RealGameplay = true;
		gameObject.GetComponent<TweenVolume>().to = _local.MusicVolume;
		// Sheets get their references before the vehicle spawns and before Update activates the
		// first sheet. Passing true includes inactive children.
		foreach(MenuSheet sheet in sheets)
		{
			sheet.Initialize(SheetManager, _api, _local, _data);
		}
		_firstSheet = WelcomeSheet;
		GarageSheet.SpawnVehicle(_local.VehicleID);
		// The first Start in the process starts no stats sync. Later runs begin syncing one second
		// after Start.
		if(newgame)
		{
			_synciap = true;
		}else{
			_syncStatsTimer = vp_Timer.In(1f, SyncronizeStats, 1);
		}
	}
	
	/// <summary>
	/// A batch is sent only when the profile id is positive (so not the default -1), a unique id
	/// exists and a token is held.
	/// </summary>
	private void SyncronizeStats()
	{
		Profile pro = _local.ActiveProfile;
		if( pro.ID > 0 && (!string.IsNullOrEmpty(pro.UniqueId)) && _local.Online )
		{
			Stats s = pro.GetNextStats();
			
			if( s != null )
			{
				Dictionary<string, object> statData = new Dictionary<string, object>();
				statData.Add("id",pro.ID);
				statData.Add("serial",pro.StatSerial);
				statData.Add("stats", s.StatDict );
				_api.SendRequest("/stats/",statData,
					delegate(APIResponse r)
					{
						SyncStatsCallback(r,pro,s);
					});
			}
		}
	}
	
	/// <summary>
	/// On success the serial is stored, the batch is dropped, the data is saved and the next send
	/// is scheduled, so batches go out one at a time. The listed errors drop the batch without
	/// rescheduling. Any other error keeps the batch and ends the chain.
	/// </summary>
	private void SyncStatsCallback(APIResponse r, Profile pro, Stats s)
	{
		if( r.IsResponseSuccess() )
		{
			pro.StatSerial = SSTools.GetDictInt("serial", r.Dict);
			pro.RemoveStats(s);
			_local.Save(_data);
			_syncStatsTimer = vp_Timer.In(1f, SyncronizeStats, 1);
			return;
		}
		else
		if( r.Error == "fatal" || r.Error == "errStat" ||
		    r.Error == "errSystem" || r.Error == "errNoVehicle" )
		{
			pro.RemoveStats(s);
			_local.Save(_data);			
		}
	}
	
	void Update()
	{
		// The target frame is fixed on the first Update: if that Update runs at frame 10, the
		// first sheet appears at frame 15.
		if( _initFrame == -1 )
			_initFrame = Time.frameCount + 5;
		if( !_initialized )
		{
			if( _initFrame == Time.frameCount )
			{
				_initialized = true;
				SheetManager.ActivateSheet(_firstSheet, true, 0);
			}
		}
		if( Input.GetKeyDown(KeyCode.Escape) )
		{
			if( SheetManager.ActiveSheet == WelcomeSheet )
			{
				CytarenSdk.Instance.OnQuitGame();
			}
		}
	}
}
