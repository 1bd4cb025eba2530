/*
 * Lets the player name, password-protect and sync the active profile with the server. The save
 * button checks the name and passes it to SaveProfile, which posts to /save/. SaveProfileCallback
 * then stores the returned identity, loads any server save and calls Introduce. Introduce posts
 * device data to /introduce/, and its callback refreshes funds, items, vehicles and in-app
 * purchases, and can upload the local save to /putsave/. _pwdvalue carries the typed password from
 * the button handler into the request and is cleared when the reply arrives. Leaving the sheet
 * while it is visible writes an unsaved profile locally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FenveTia;
using UnityEngine;

public class ProfileSheet : MenuSheet
{
	public UIInput ProfileName;
	
	public UIInput Password;
	
	public UIButton SaveBtn;

	public SelectSaveSheet SelectSave;

	public GarageSheet Garage;
	
	public AudioSource MenuMusic;

	/// <summary>
	/// Password held between the button press and the /save/ reply. It is taken from the input only
	/// when nothing is pending, and SaveProfileCallback resets it to null.
	/// </summary>
	private string _pwdvalue = null;

	/// <summary>
	/// Whitelist for profile names. OnSaveButton rejects any name containing a character that is
	/// not in this string, and each character must appear only once.
	/// </summary>
	private string _validchars = "abcdefghijklmnopqrstuvxyzwABCDEFGHIJKLMNOPQRSTUVXYZW 1234567890.,[]!<>=_+-*@#$%^&()";

	public override void ActivateSheet()
	{
		base.ActivateSheet();

		// Both the shown value and the default text start as the stored profile name.
		ProfileName.value = _local.ActiveProfile.Name;
		ProfileName.defaultText = _local.ActiveProfile.Name;
	}

	public override void DeactivateSheet()
	{
		// Saves locally only when the sheet was actually shown and the profile still has unsaved
		// changes.
		if (_sheetVisible && !_local.ActiveProfile.Saved)
			_local.Save(_data);

		base.DeactivateSheet();
	}

	/// <summary>
	/// putsave travels as the request context and is read back as r.Context in IntroduceCallback to
	/// decide whether to upload the local save.
	/// </summary>
	private void Introduce(bool putsave)
	{
		Dictionary<string, object> vals = new Dictionary<string, object>();

		vals.Add("id", _local.ActiveProfile.ID);
		vals.Add("uniqueid", _local.ActiveProfile.UniqueId);
		vals.Add("device", string.Empty);
		vals.Add("description", SSTools.GetDeviceDescription());
		vals.Add("platform", 0);
		
		_api.ResetDux();

		_api.SendRequest("/introduce/", vals, IntroduceCallback, putsave);
	}

	private void IntroduceCallback(APIResponse r)
	{
		if (r.IsResponseSuccess())
		{
			_local.Funds = SSTools.GetDictInt("funds", r.Dict);
			_local.Jobs = SSTools.GetDictInt("jobs", r.Dict);
			_local.FuelPrice = SSTools.GetDictFloat("fuelprice", r.Dict);
			_local.AdValue = SSTools.GetDictInt("advalue", r.Dict);
			_local.Token = SSTools.GetDictString("token", r.Dict);
			_local.ActiveProfile.StatSerial = SSTools.GetDictInt("statserial", r.Dict);
			_local.ActiveProfile.Secure = SSTools.GetDictBool("secure", r.Dict);
			string savekey = SSTools.GetDictString("savekey", r.Dict);

			// Uploads the local save only when the server's save key matches the stored one and
			// the caller passed true, as Introduce(true) does.
			if (_local.ActiveProfile.SaveKey == savekey && (bool)r.Context)
			{
				string save = _local.GetSaveForServer(_data);

				Dictionary<string, object> vals = new Dictionary<string, object>();

				vals.Add("save", save);
				// The "ss" value is derived from the save text, the save key and the API offset.
				vals.Add("ss", LocalPlayer.GetSaveSerial(save, _local.ActiveProfile.SaveKey, _api.Offset));
				vals.Add("id", _local.ActiveProfile.ID);

				_api.SendRequest("/putsave/", vals, OnSendSave, null);
			}

			bool update = false;

			// A present items list replaces local items wholesale. UpdateActiveItems' result later
			// decides whether garage properties are reset.
			if (r.Dict.Contains("items"))
			{
				_local.ClearItems();

				IList ilst = r.Dict["items"] as IList;
				foreach (object item in ilst)
				{
					// Numbers in the response dictionary are boxed as long, so they are unboxed to
					// long before narrowing. A direct (int) cast of a boxed long throws
					// InvalidCastException.
					int id = (int)(long)item;
					_local.AddItem(id);
				}

				update = _data.UpdateActiveItems();
			}

			if (r.Dict.Contains("vehicles"))
			{
				bool found = false;

				IList lst = r.Dict["vehicles"] as IList;
				VehicleProperties first = null;
				foreach (object v in lst)
				{
					// Each vehicle entry is a list of id, job count and mileage, in that order.
					IList a = v as IList;

					int id = (int)(long)a[0];
					int vjobs = (int)(long)a[1];
					int mil = (int)(long)a[2];

					VehicleProperties vp = _data.GetVehicle(id);
					if (id == _local.VehicleID)
						found = true;

					vp.Owned = true;
					vp.Jobs = vjobs;
					vp.Mileage = mil;

					if (first == null)
						first = vp;
				}

				// If the selected vehicle is not owned but the server listed some, the first
				// listed vehicle becomes current and is spawned. Otherwise properties are only
				// reset when the item update reported a change.
				if (!found && lst.Count > 0)
				{
					_local.VehicleID = first.ID;
					_local.Jobs = first.Jobs;
					Garage.SpawnVehicle(_local.VehicleID);
				}
				else if (update)
				{
					Garage.ResetProperties();
				}
			}
			
			// Cleared even when the reply has no "iap" key, so a missing key leaves no purchases.
			_local.ClearIap();
			
			if (r.Dict.Contains("iap"))
			{
				IList lst = r.Dict["iap"] as IList;
				foreach(string itid in lst)
					_local.AddIap(itid);
			}
		}
		else if (r.Error == "errNoAccess")
		{
			_manager.Notification.Add("Profile authentication failed, damaged local save!", true);
		}
		else if (r.Error == "errNoProfile")
		{
			_manager.Notification.Add("Profile does not exist!", true);

			// An ID of -1 with no unique id makes SaveProfile send only the device description.
			_local.ActiveProfile.ID = -1;
			_local.ActiveProfile.UniqueId = null;
			_local.ActiveProfile.Name = null;
			SaveProfile(_local.ActiveProfile);
		}
		else
		{
			_manager.Notification.Add("Unable to authenticate profile!", true);
		}
	}
	
	public void OnSaveButton()
	{
		string profile = ProfileName.value;

		// Names shorter than 3 characters are rejected before the character check.
		if (profile.Length < 3)
		{
			_manager.Notification.Add("Profile name must be at least 3 characters!", true);
			return;
		}

		Dictionary<char, bool> dct = new Dictionary<char, bool>();
		foreach (char c in _validchars)
			dct.Add(c, true);

		foreach (char c in profile)
		{
			if (!dct.ContainsKey(c))
			{
				MessageManager.Instance.AddMessage("Illegal characters in company name: " + profile 
				                                   + "\n\nValid characters are: " + _validchars, "Info", null, null);
				return;
			}
		}

		// A request is sent only if the name changed, a password was typed or the profile is still
		// unsaved.
		if (profile != _local.ActiveProfile.Name ||
		    !string.IsNullOrEmpty(Password.value) ||
		    !_local.ActiveProfile.Saved)
		{
			_local.ActiveProfile.Saved = false;
			_local.ActiveProfile.Name = profile;
			
			// Raising a negative ID to 0 makes SaveProfile include the name, password and id.
			if (_local.ActiveProfile.ID < 0)
				_local.ActiveProfile.ID = 0;

			if (string.IsNullOrEmpty(_pwdvalue))
				_pwdvalue = Password.value;

			SaveProfile(_local.ActiveProfile);
		}
	}

	private void OnSendSave(APIResponse r)
	{
		if (r.IsResponseSuccess())
		{
			_manager.Notification.Add("Saved to server!", true);
		}
		else if (r.Error == "errSaveSerial")
		{
			_manager.Notification.Add("Unable to save, other player playing?", true);
		}
		else if (r.Error == "errNotAvailable")
		{
			_manager.Notification.Add("Server save game not available!", true);
		}
		else
		{
			_manager.Notification.Add(r.Error, true);
		}
	}

	private void SaveProfile(Profile pro)
	{
		Dictionary<string, object> vals = new Dictionary<string, object>();
		
		// Request fields depend on the profile. uniqueid is sent only when known, and name, id and
		// an optional password with device are sent only when ID is zero or more.
		if (!string.IsNullOrEmpty(pro.UniqueId))
			vals.Add("uniqueid", pro.UniqueId);

		vals.Add("description", SSTools.GetDeviceDescription());

		if (pro.ID >= 0)
		{
			vals.Add("name", pro.Name);
			if (!string.IsNullOrEmpty(_pwdvalue))
			{
				vals.Add("password", _pwdvalue);
				vals.Add("device", string.Empty);
			}
			vals.Add("id", pro.ID);
		}

		// Stays disabled until SaveProfileCallback re-enables it, so a second /save/ cannot be
		// started meanwhile.
		SaveBtn.isEnabled = false;

		_api.SendRequest("/save/", vals, SaveProfileCallback, null);
	}
	
	private void SaveProfileCallback(APIResponse r)
	{
		// Runs before the success check, so the button and password are reset on success and
		// failure alike.
		SaveBtn.isEnabled = true;

		Password.value = string.Empty;
		_pwdvalue = null;

		if (r.IsResponseSuccess())
		{
			_local.ActiveProfile.Saved = true;
			_local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
			_local.ActiveProfile.Name = r.Dict["name"] as string;
			_local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
			ProfileName.value = _local.ActiveProfile.Name;

			if (r.Dict.Contains("savekey"))
				_local.ActiveProfile.SaveKey = r.Dict["savekey"] as string;

			// After a non-empty server save is used, Introduce(false) skips uploading. Without
			// one, Introduce(true) lets the local save be uploaded when the keys match.
			if (r.Dict.Contains("save") && !string.IsNullOrEmpty(r.Dict["save"] as string))
			{
				if (_local.LoadServerSave(r.Dict, _data, _api.Offset))
				{
					_local.Save(_data);
					MenuMusic.volume = _local.MusicVolume;
					Garage.SpawnVehicle(_local.VehicleID);
					Garage.ResetProperties();
				}

				Introduce(false);
			}
			else
			{
				Introduce(true);
			}

			_manager.Notification.Add("Success!", false);

			if (r.Dict.Contains("info"))
				_manager.Notification.Add(r.Dict["info"] as string, true);

			_local.Save(_data);
		}
		else
		{
			// An existing profile (ID above 0) is still introduced, so server state is refreshed
			// even when the save failed.
			if (_local.ActiveProfile.ID > 0)
				Introduce(false);

			if (r.Error == "errNameNotAvailable")
			{
				// For these four errors the server's id, name and unique id are adopted and marked
				// saved, so the field shows the server's name.
				_manager.Notification.Add("Sorry '" + _local.ActiveProfile.Name + "' is taken!", false);

				_local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
				_local.ActiveProfile.Name = r.Dict["name"] as string;
				_local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
				_local.ActiveProfile.Saved = true;
				ProfileName.value = _local.ActiveProfile.Name;
				_local.Save(_data);
			}
			else if (r.Error == "errNoAccess")
			{
				_manager.Notification.Add("Profile not available!", true);

				_local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
				_local.ActiveProfile.Name = r.Dict["name"] as string;
				_local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
				_local.ActiveProfile.Saved = true;
				ProfileName.value = _local.ActiveProfile.Name;
				_local.Save(_data);
			}
			else if (r.Error == "errNoPassword")
			{
				_manager.Notification.Add("Enter password for profile!", true);
				
				_local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
				_local.ActiveProfile.Name = r.Dict["name"] as string;
				_local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
				_local.ActiveProfile.Saved = true;
				ProfileName.value = _local.ActiveProfile.Name;
				_local.Save(_data);
			}
			else if (r.Error == "errNoDeviceSlots")
			{
				_manager.Notification.Add("No free devices for that profile!", true);

				_local.ActiveProfile.ID = SSTools.GetDictInt("id", r.Dict);
				_local.ActiveProfile.Name = r.Dict["name"] as string;
				_local.ActiveProfile.UniqueId = r.Dict["uniqueid"] as string;
				_local.ActiveProfile.Saved = true;
				ProfileName.value = _local.ActiveProfile.Name;
				_local.Save(_data);
			}
			else
			{
				_manager.Notification.Add(r.Error, true);
			}
		}
	}
}
