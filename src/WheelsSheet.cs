/*
 * Runs a garage menu page for choosing wheels for the player's current vehicle, using the _vehicle
 * that ActivateSheet looks up. Each fade-in rebuilds a grid of items sorted by unlock value, price
 * and name, and the next Update lays out the grid and centres it on the current wheel. When
 * centring finishes, the centred item's wheel becomes current, and UpdateBuySellInfo refreshes the
 * button, price and lock labels and passes the wheel to the VehicleInputManager through SetWheels.
 * Buying marks the wheel owned, deducts funds and saves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WheelsSheet : CTSMenuSheet
{
	public GameObject MenuItemPrefab;
	public UIGrid Grid;
	public UICenterOnChild CoC;
	public UIButton BuySellBtn;
	public Color CenteredColor;
	public Color DefaultColor;
	public UILabel ItemPrice;
	public GarageSheet Garage;

	/// <summary>
	/// Set after a rebuild so the next Update does the layout and centring exactly once.
	/// </summary>
	private Boolean _init = false;
	private Transform _initialCenterOn;
	private WheelProperties _current;
	private VehicleProperties _vehicle;
	/// <summary>
	/// Assigned through VIM; UpdateBuySellInfo calls it, so it must be set before any item is
	/// shown.
	/// </summary>
	private VehicleInputManager _vim;

	public VehicleInputManager VIM
	{
		set { _vim = value; }
	}

	public override void ActivateSheet()
	{
		base.ActivateSheet();

		_vehicle = _data.GetVehicle(_local.VehicleID);
	}

	protected override void Awake()
	{
		base.Awake();

		CoC.onFinished += OnCenterFinished;
	}

	/// <summary>
	/// Funds are deducted and the save made only when the bought wheel is the current one. The
	/// notice and the funds refresh happen for any id.
	/// </summary>
	void BuyItemCallback(Int32 id)
	{
		WheelProperties wp = _vehicle.GetWheel(id);
		wp.Owned = true;

		if (_current == wp)
		{
			_vehicle.ActiveWheel = _current.ID;
			
			_local.Funds -= wp.Price;

			UpdateBuySellInfo(wp);

			_local.Save(_data);
		}

		_manager.Notification.Add("You bought '" + wp.Name + "'", true);

		UpdateFunds();
	}

	public override void DeactivateSheet()
	{
		base.DeactivateSheet();

		if (_data != null)
			_local.Save(_data);
	}

	protected override String GetActiveIAPItem()
	{
		if (_current != null)
		{
			if (!String.IsNullOrEmpty(_current.IAPId))
				return _current.IAPId;
		}

		return base.GetActiveIAPItem();
	}

	public void OnBuyIAP()
	{
		DoBuyIAP(_current.IAPId);
	}

	public override void OnBuyIAPCompleted(APIResponse r)
	{
		base.OnBuyIAPCompleted(r);

		UpdateBuySellInfo(_current);
	}

	/// <summary>
	/// Disables the button and buys at once through BuyItemCallback; UpdateBuySellInfo then sets
	/// the button state again.
	/// </summary>
	public void OnBuySellButton()
	{
		BuySellBtn.isEnabled = false;

		Dictionary<String, System.Object> dict = new Dictionary<String, System.Object>();

		// Item id
		dict.Add("itemid", _current.ID);

		// Player ID		
		dict.Add("id", _local.ActiveProfile.ID);

		// Immediately buy for mockup
		BuyItemCallback( _current.ID );
	}

	/// <summary>
	/// Every grid label is reset to DefaultColor before the centred one is highlighted, so only one
	/// item stays highlighted. Items without a Tag are ignored.
	/// </summary>
	void OnCenterFinished()
	{
		GameObject go = CoC.centeredObject;

		if (go != null)
		{
			Tag tag = go.GetComponent<Tag>();

			if (tag != null)
			{
				// Disable previous
				for (Int32 i = 0; i < Grid.transform.childCount; i++)
					Grid.transform.GetChild(i).GetComponentInChildren<UILabel>().color = DefaultColor;

				go.GetComponentInChildren<UILabel>().color = CenteredColor;

				WheelProperties wp = tag.ObjectValue as WheelProperties;

				// Update buy/sell info
				UpdateBuySellInfo(wp);

				_current = wp;
			}
		}
	}

	public override void OnFadeInStarted()
	{
		base.OnFadeInStarted();

		// Destroyed immediately so the rebuilt grid holds only the new children.
		foreach(Transform child in Grid.GetChildList())
			DestroyImmediate(child.gameObject);

		// If none has been assigned
		if (_current == null)
			_current = _vehicle.GetWheel(); // active wheel

		List<WheelProperties> lw = new List<WheelProperties>(_vehicle.Wheels);

		// Sort by unlock value (based on jobs done)
		lw.Sort(delegate(WheelProperties x, WheelProperties y) {
			if (x.UnlockValue == y.UnlockValue)
			{
				if (x.Price == y.Price) 
					return x.Name.CompareTo(y.Name);
				else
					return x.Price - y.Price;
			}
			else
				return x.UnlockValue - y.UnlockValue;
		});

		foreach(WheelProperties w in lw)
		{
			GameObject go = Instantiate(MenuItemPrefab) as GameObject;
			go.transform.SetParent(Grid.transform);
			go.transform.localScale = Vector3.one;

			// Name
			go.transform.GetChild(0).GetComponent<UILabel>().text = w.Name;
			
			// Wheel
			go.GetComponent<Tag>().ObjectValue = w;
			
			// Remembers the item for the current wheel as the centring target.
			if (_current.ID == w.ID)
				_initialCenterOn = go.transform;
		}

		_init = true;
	}

	/// <summary>
	/// Clears ownership; if the sold wheel is current, the active wheel falls back to ID 0, which
	/// always counts as owned.
	/// </summary>
	void SellItemCallback(Int32 id)
	{
		WheelProperties p = _vehicle.GetWheel(id);
		p.Owned = false;

		// Active = Enabled, for sell, we need to switch wheel back to a default!
		if (_current == p)
			_vehicle.ActiveWheel = 0;

		_local.Save(_data);

		_manager.Notification.Add("You sell your '" + p.Name + "'", true);
		
		UpdateBuySellInfo(p);

		UpdateFunds();
	}

	protected override void Update()
	{
		base.Update();

		// Runs once per rebuild: it updates the panel anchors, repositions the grid, then centres
		// on the remembered item.
		if (_init == true)
		{
			_init = false;
			NGUITools.FindInParents<UIPanel>(Grid.gameObject).UpdateAnchors();
			Grid.Reposition();
			CoC.CenterOn(_initialCenterOn);
		}
	}

	private void UpdateBuySellInfo(WheelProperties p)
	{
		// Buying is blocked when jobs are below the unlock value, funds are below the price, or
		// the price is negative.
		Boolean off = 
			p.UnlockValue > _vehicle.Jobs ||
			p.Price > _local.Funds ||
			p.Price < 0;
		
		UILabel lbl = BuySellBtn.GetComponentInChildren<UILabel>();
		
		// Buy
		if (p.Owned)
		{
			// Showing an owned wheel also makes it the vehicle's active wheel.
			_vehicle.ActiveWheel = p.ID;
			
			lbl.text = "Owned";
			lbl.color = DefaultColor;
			ItemPrice.text = String.Empty;
		}
		else
		{
			lbl.text = "Buy";
			lbl.color = Color.green;
			
			if (p.Price > 0)
				ItemPrice.text = p.Price.ToString();
			else
				ItemPrice.text = String.Empty;
			
			WidgetHelper wh = Locked.GetComponent<WidgetHelper>();
			
			// For example, unlock 5 with 3 jobs and price 200 shows "2 jobs, $200". With the jobs
			// met but funds at 150, it shows "50 needed".
			if (p.UnlockValue > _vehicle.Jobs)
				(wh.Widgets[0] as UILabel).text = (p.UnlockValue - _vehicle.Jobs).ToString() + " jobs, $" + p.Price;
			else if (p.Price > _local.Funds)
				(wh.Widgets[0] as UILabel).text = (p.Price - _local.Funds).ToString() + " needed";
			else if (p.Price < 0)
				(wh.Widgets[0] as UILabel).text = String.Empty; // Not for sale
			else
				(wh.Widgets[0] as UILabel).text = String.Empty;
		}

		// The IAP button shows only for unowned wheels with an IAP id. The lock shows and buying
		// is disabled when an unowned wheel is blocked.
		BuyIAP.SetActive(!String.IsNullOrEmpty(p.IAPId) && !p.Owned);

		Locked.SetActive(off && !p.Owned);
		BuySellBtn.isEnabled = (!p.Owned && !off);
		BuySellBtn.UpdateColor(true);

		_vim.SetWheels(p);
	}
}
