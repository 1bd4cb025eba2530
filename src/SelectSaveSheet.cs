/*
 * Offers a choice between the server save game held in _save and the local one. Next loads the
 * server save into _data and stores it locally. Back uploads the local data to /putsave/, and once
 * the reply succeeds it stores the data locally and runs the base back action.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SelectSaveSheet : MenuSheet {
	IDictionary _save;
	/// <summary>
	/// Set while an upload is pending, so repeated Back presses send only one request; cleared when
	/// the reply arrives.
	/// </summary>
	bool _sending;
	
	public override void ActivateSheet()
	{
		base.ActivateSheet();
		_manager.Notification.CancelActiveMessage(true);
	}
	
	/**
	 * The "next" button loads the server's save game
	 */
	public override void OnNextButton()
	{
		if(_local.LoadServerSave(_save,_data,_api.Offset))
		{
			_local.Save(_data);
			_manager.Notification.Add("Server save game loaded!",false);
			base.OnNextButton();
		}
		else
		{
			_manager.Notification.Add("Unable to load server save game!",false);
		}
	}
	
	/**
	 * The "back" button sends the local save game to the server
	 */
	public override void OnPrevButton()
	{
		if(_sending)
			return;
		
		_sending = true;
		
		_local.ActiveProfile.SaveKey=_save["savekey"] as string;
		string gameDataJson=_local.GetSaveForServer(_data);
		var param = new Dictionary<string, object>();
		param.Add("save", gameDataJson);
		// The serial is derived from the payload, the save key just copied from the server save,
		// and the API offset.
		param.Add("ss", LocalPlayer.GetSaveSerial(gameDataJson, _local.ActiveProfile.SaveKey,_api.Offset));
		param.Add("id", _local.ActiveProfile.ID);
		_api.SendRequest( "/putsave/", param, OnSendSave, null );
	}
	
	private void OnSendSave( APIResponse r )
	{
		_sending = false;
		if ( r.IsResponseSuccess() )
		{
			_local.Save(_data);
			_manager.Notification.Add("Saved to server!",true);
			base.OnPrevButton();
			return;
		}
		if(r.Error=="errSaveSerial")
			_manager.Notification.Add("Unable to save, other player playing?",true);
		else if(r.Error=="errNotAvailable")
			_manager.Notification.Add("Server save game not available!",true);
		else
			_manager.Notification.Add(r.Error,true);
	}
	
	public IDictionary Save { set { _save = value; } }
}
