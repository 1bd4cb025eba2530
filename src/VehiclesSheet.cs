/*
 * Menu sheet that lists every vehicle in a scrolling grid, shows the centered one in the garage,
 * and buys or sells it. OnFadeInStarted rebuilds the grid and tags each item with its
 * VehicleProperties. The next Update centers the saved vehicle. Each centering then runs
 * OnCenterFinished, which highlights the item, spawns the vehicle, refreshes the buy/sell controls
 * and sets _current. Purchases and sales change ownership, funds and the active vehicle locally,
 * and then save.
 */
using UnityEngine;
using System.Collections.Generic;

public class VehiclesSheet : CTSMenuSheet
{
	public GameObject VehicleMenuItemPrefab;
	public UIGrid Grid;
	public UICenterOnChild CoC;
	public UILabel ItemPrice;
	public UIButton BuySellBtn;
	public Color CenteredColor;
	public Color DefaultColor;
	public GarageSheet Garage;

	bool _init;
	Transform _initialCenterOn;

	VehicleProperties _current;

	protected override void Awake ()
	{
		base.Awake ();
		// Centering a grid item is what selects a vehicle, so every scroll stop goes through
		// OnCenterFinished.
		CoC.onFinished += OnCenterFinished;
	}

    /// <summary>
    /// Marks the vehicle owned, fills it to the tank of engine ID 0 and subtracts the price. If the
    /// vehicle is on display, it also becomes the active vehicle, the last used destination is
    /// dropped, and the Count pref is reset to 0.
    /// </summary>
    private void BuyVehicleCallback(int id)
    {
        VehicleProperties vp = _data.GetVehicle(id);
        vp.Owned = true;
        vp.Fuel = vp.GetEngine(0).Tank;
        _local.Funds -= vp.Price;

        if (_current == vp)
        {
            _local.VehicleID = _current.ID;
			List<int> usedDestinations = LocalPlayer.Instance().UsedDestinations;

			if( usedDestinations.Count > 0 ) usedDestinations.RemoveAt( usedDestinations.Count - 1 );
			LocalPlayer.Instance().UsedDestinations = usedDestinations;

			PlayerPrefs.SetInt( "Count", 0 );

            _local.Save(_data);
            UpdateBuySellInfo(_current);
        }

        _manager.Notification.Add("You bought '" + vp.Name + "'", true);
        UpdateFunds();

        _local.Save(_data);
    }

    public override void DeactivateSheet()
    {
        base.DeactivateSheet();

        if (_data != null)
        {
            _local.Save(_data);
        }
    }

	protected override string GetActiveIAPItem ()
	{
		if (_current != null && !string.IsNullOrEmpty (_current.IAPId))
			return _current.IAPId;
		return base.GetActiveIAPItem ();
	}

	public void OnBuyIAP ()
	{
		DoBuyIAP (_current.IAPId);
	}

	public override void OnBuyIAPCompleted (APIResponse r)
	{
		base.OnBuyIAPCompleted (r);
		
		if (r.IsResponseSuccess ())
		{
			UpdateBuySellInfo (_current);
		}
	}

	/// <summary>
	/// Owned vehicles are sold and others are bought. The button is disabled before buying, and
	/// UpdateBuySellInfo then sets its state from the new ownership.
	/// </summary>
	public void OnBuySellButton()
	{
		if (_current.Owned)
		{
			Dictionary<string, object> requestBody = new Dictionary<string, object>();
			requestBody.Add("itemid", _current.ID);
			requestBody.Add("id", _local.ActiveProfile.ID);
            SellVehicleCallback(_current.ID);
        }
		else
		{
            BuySellBtn.isEnabled = false;
			Dictionary<string, object> requestBody = new Dictionary<string, object>();
			requestBody.Add("itemid", _current.ID);
			requestBody.Add("id", _local.ActiveProfile.ID);
            BuyVehicleCallback(_current.ID);
        }
	}

	/// <summary>
	/// Labels are reset to DefaultColor before the centered one is highlighted. UpdateBuySellInfo
	/// runs before _current changes, so centering on an owned vehicle also makes it the active
	/// VehicleID.
	/// </summary>
	private void OnCenterFinished ()
	{
		GameObject g = CoC.centeredObject;

		if (g != null)
		{
			Tag tag = g.GetComponent<Tag> ();

			if (tag != null)
			{
				for (int i = 0; i < Grid.transform.childCount; i++)
				{
					Grid.transform.GetChild (i).GetComponentInChildren<UILabel> ().color = DefaultColor;
				}

				g.GetComponentInChildren<UILabel> ().color = CenteredColor;
				//Change active ride
				VehicleProperties vp = tag.ObjectValue as VehicleProperties;
                //Spawn new car
                Garage.SpawnVehicle(vp.ID);

                UpdateBuySellInfo(vp);

				_current = vp;
			}
		}
	}
	
	public void OnChangeVehicle ()
	{
		
	}
	
	/// <summary>
	/// With no current vehicle, the saved VehicleID chooses one. Old items are destroyed
	/// immediately so they are gone before the new ones join the grid.
	/// </summary>
	public override void OnFadeInStarted ()
	{
		base.OnFadeInStarted ();

		if (_current == null)
		{
			_current = _data.GetVehicle (_local.VehicleID);
		}

		foreach (Transform t in Grid.GetChildList ())
		{
			DestroyImmediate (t.gameObject);
		}
		
		foreach (VehicleProperties vp in _data.Vehicles)
		{
			GameObject go = Instantiate (VehicleMenuItemPrefab) as GameObject;
			go.transform.SetParent (Grid.transform);
			go.transform.localScale = Vector3.one;
			UILabel label = go.transform.GetChild (0).GetComponent<UILabel> ();
			label.text = vp.Name;
			Tag tag = go.GetComponent<Tag> ();
			tag.ObjectValue = vp;
			
			if (_current.ID == vp.ID)
			{
				_initialCenterOn = go.transform;
			}
		}
		
		_init = true;
	}
	
	/// <summary>
	/// Clearing _current makes the next fade-in start again from the saved VehicleID.
	/// </summary>
	public override void OnPrevButton ()
	{
		//Reset current
		_current = null;
		
		base.OnPrevButton ();
	}
	
	/// <summary>
	/// If the sold vehicle is on display, the active VehicleID falls back to the first owned
	/// vehicle in _data.Vehicles order, or to -1 when none is owned.
	/// </summary>
	private void SellVehicleCallback (int id)
	{
		VehicleProperties vp = _data.GetVehicle (id);
		vp.Owned = false;
		_local.RemoveItem (vp.ID);
		
		if (_current == vp)
		{
			_local.VehicleID = -1;
			
			foreach (VehicleProperties v in _data.Vehicles)
			{
				if (v.Owned)
				{
					_local.VehicleID = v.ID;
					break;
				}
			}

			UpdateBuySellInfo(_current);
		}

        _local.Save(_data);
		_manager.Notification.Add("You sell your '" + vp.Name + "'", true);
		UpdateFunds();
	}
	
	protected override void Update ()
	{
		base.Update ();

		// Runs once after a rebuild: anchors and grid positions are refreshed first, so CenterOn
		// works with the final layout.
		if (_init)
		{
			_init = false;
			NGUITools.FindInParents<UIPanel> (Grid.gameObject).UpdateAnchors ();
			Grid.Reposition ();
			CoC.CenterOn (_initialCenterOn);
		}
	}

	void UpdateBuySellInfo (VehicleProperties vp)
	{
		// Locked when the vehicle needs more jobs than the player has, costs more than current
		// funds, or has a negative price. The hint shows the first reason that applies:
		// UnlockValue 10 with 4 jobs shows "6 jobs, $" plus the price, and Price 500 with 300
		// funds shows "200 needed".
		bool locked = vp.UnlockValue > _local.Jobs || vp.Price > _local.Funds || vp.Price < 0;

		UILabel label = BuySellBtn.GetComponentInChildren<UILabel> ();
		
		if (vp.Owned)
		{
			_local.VehicleID = vp.ID;
			label.text = "Owned";
            ItemPrice.text = string.Empty;
			label.color = DefaultColor;
		}
		else
		{
			label.text = "Buy";
			label.color = Color.green;
						
			if (vp.Price > 0)
            {
                ItemPrice.text = vp.Price.ToString();
            }
			else
			{
                ItemPrice.text = string.Empty;
            }
			
			WidgetHelper wh = Locked.GetComponent<WidgetHelper> ();
			
			if (vp.UnlockValue > _local.Jobs)
			{
                (wh.Widgets [0] as UILabel).text = (vp.UnlockValue - _local.Jobs).ToString() + " jobs, $" + vp.Price;
            }
			else if (vp.Price > _local.Funds)
			{
                (wh.Widgets [0] as UILabel).text = (vp.Price - _local.Funds).ToString() + " needed";
            }
			else if (vp.Price < 0)
			{
                if (!string.IsNullOrEmpty(vp.IAPId))
                {

                }
                else
                {
                    (wh.Widgets[0] as UILabel).text = string.Empty;
                }
            }
			else
			{
                (wh.Widgets[0] as UILabel).text = string.Empty;
			}
		}


		// The IAP button shows only for unowned vehicles with an IAPId, and the lock only for
		// unowned locked ones.
		BuyIAP.SetActive (!string.IsNullOrEmpty (vp.IAPId) && !vp.Owned);
		Locked.SetActive (locked && !vp.Owned);
		BuySellBtn.isEnabled = !vp.Owned && !locked;
		BuySellBtn.UpdateColor(true);
	}
}
