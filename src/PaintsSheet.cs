/*
 * Garage sheet listing the current vehicle's paints as a centred scroll grid, with buy and in-app
 * purchase controls. OnFadeInStarted rebuilds the grid and flags a layout that Update performs
 * once, on the next frame. Centring a tile calls OnCenterFinished, which makes that paint current.
 * Through UpdateBuySellInfo it then refreshes the price, lock message and buttons and previews the
 * paint on the vehicle. BuyItemCallback marks a paint owned, charges its price and saves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using unibill;

using SRVR3;

public class PaintsSheet : CTSMenuSheet {

	public GameObject MenuItemPrefab;

	public UIGrid Grid;
	public UICenterOnChild CoC;
	public UILabel ItemPrice;
	public UIButton BuySellBtn;

	// Unity Colors
	public Color CenteredColor;
	public Color DefaultColor;

	// external refs
	public GarageSheet Garage;

	// private internal vars
	private bool _init;
	private Transform _initialCenterOn;

	private PaintProperties _current;
	private VehicleProperties _vehicle;
	/// <summary>
	/// Set through VIM. UpdateBuySellInfo calls it on every refresh, so it must be assigned before
	/// any tile is centred.
	/// </summary>
	private VehicleInputManager _vim;

	#region Public Methods

	public override void ActivateSheet() {
		base.ActivateSheet();

		_vehicle = _data.GetVehicle(_local.VehicleID);
	}


	protected override void Awake() {
		base.Awake();

		CoC.onFinished += OnCenterFinished;
	}

	private void BuyItemCallback(int id) {

		PaintProperties paint = _vehicle.GetPaint( id );
		paint.Owned = true;

		// Funds are charged and the paint activated only when the bought paint is still the
		// centred one.
		if (_current == paint) {
			UpdateBuySellInfo( paint );
			_local.Funds = _local.Funds - paint.Price;

			_vehicle.ActivePaint = _current.ID;
			_local.Save(_data);
		}

		_manager.Notification.Add("You bought '" + paint.Name + "'", true);
		UpdateFunds();
	}

	public override void DeactivateSheet() {
		base.DeactivateSheet();

		// save here instead of at the callback for performance
		if (_data != null) {
			_local.Save(_data); 
		}
	}

	#region IAP

	protected override string GetActiveIAPItem() {
		// A paint's own IAP id takes precedence; otherwise the base item is used.
		if (_current != null && !string.IsNullOrEmpty(_current.IAPId)) {
			return _current.IAPId;
		}

		return base.GetActiveIAPItem();
	}

	public void OnBuyIAP() {
		DoBuyIAP(_current.IAPId);
	}

	public override void OnBuyIAPCompleted(APIResponse r) {
		base.OnBuyIAPCompleted(r);

		if (r.IsResponseSuccess()) {
			UpdateBuySellInfo( _current );
		}
	}

	#endregion

	public void OnBuySellButton() {
		// lets the user wait until the transaction is completed
		BuySellBtn.isEnabled = false;

		Dictionary<string, object> d = new Dictionary<string, object>();
		d.Add("itemid", _current.ID);
		d.Add("id", _local.ActiveProfile.ID);


		// current
		BuyItemCallback(_current.ID);
	}


	private void OnCenterFinished() {
		GameObject go = CoC.centeredObject;
		if (go != null) {
			Tag t = go.GetComponent <Tag>();
			if (t != null) {

				// reset labels
				for (int i = 0; i < Grid.transform.childCount ; ++i) {
					Grid.transform.GetChild(i).GetComponentInChildren<UILabel>().color = DefaultColor;
				}

				// set label of the centered object
				go.GetComponentInChildren<UILabel>().color = CenteredColor;

				PaintProperties current = t.ObjectValue as PaintProperties;
				UpdateBuySellInfo(current);
				_current = current;
			}
		}
	}


	public override void OnFadeInStarted() {
		base.OnFadeInStarted();

		foreach(Transform tile in Grid.GetChildList()) {
			DestroyImmediate(tile.gameObject);
		}

		_current = _vehicle.GetPaint();
		List<PaintProperties> items = new List<PaintProperties>(_vehicle.Paints);

		// Sorts by unlock value, then price, then name. For example (unlock 0, $500), (unlock 0,
		// $200) and (unlock 3, $0) order as $200, $500, then the unlock-3 paint.
		items.Sort(delegate(PaintProperties x, PaintProperties y) {
			if (x.UnlockValue == y.UnlockValue) {
				if (x.Price == y.Price) {
					return x.Name.CompareTo(y.Name);
				} else {
					return x.Price - y.Price;
				}
			} else { 
				return x.UnlockValue - y.UnlockValue;
			}
		});

		foreach (PaintProperties item in items) {
			GameObject go = Instantiate(MenuItemPrefab) as GameObject;
			go.transform.SetParent(Grid.transform);
			go.transform.localScale = Vector3.one;
			
			go.transform.GetChild(0).GetComponent<UILabel>().text = item.Name;
			go.GetComponent<Tag>().ObjectValue = item;

			// The tile of the current paint becomes the first centring target.
			if (_current.ID == item.ID) {
				_initialCenterOn = go.transform;
			}
		}

		_init = true;
	}

	private void SellItemCallback(int id) {

		PaintProperties itemClicked = _vehicle.GetPaint( id );
		itemClicked.Owned = false;

		if (_current == itemClicked) {
			_vehicle.ActivePaint = 0;
		}

		_local.Save(_data);

		_manager.Notification.Add("You sell your '" + itemClicked.Name + "'", true);

		Funds.text = "$" + _local.Funds.ToString();
		
		_manager.Notification.Add("Transaction failed, please try again later!", false);
	}

	protected override void Update() {
		base.Update();

		if (_init) {
			_init = false;
			// Layout waits for Update so the new tiles exist. Anchors are refreshed and the grid
			// repositioned, then the grid centres on the current paint, which fires
			// OnCenterFinished.
			NGUITools.FindInParents<UIPanel>(Grid.gameObject).UpdateAnchors();
			Grid.Reposition();
			CoC.CenterOn(_initialCenterOn);
		}
	}

	private void UpdateBuySellInfo(PaintProperties p) {

		// Locked when the vehicle's jobs fall short of UnlockValue, funds are below Price, or
		// Price is negative.
		bool locked = (p.UnlockValue > _vehicle.Jobs || p.Price > _local.Funds || p.Price < 0);

		UILabel buySellLbl = BuySellBtn.GetComponentInChildren<UILabel>();
		if (p.Owned) { 
			buySellLbl.text = "Owned";
			buySellLbl.color = DefaultColor;
			ItemPrice.text = string.Empty;
			// Showing an owned paint also makes it the vehicle's active paint.
			_vehicle.ActivePaint = p.ID;
		} else { 
			buySellLbl.text = "Buy";
			buySellLbl.color = Color.green;
			if (p.Price > 0) {
				ItemPrice.text = p.Price.ToString();
			} else {
				ItemPrice.text = string.Empty;
			}

			// set the text of the lock message
			WidgetHelper lock1 = Locked.GetComponent<WidgetHelper>();
			// Example: UnlockValue 5 with 3 jobs and Price 800 shows "2 jobs, $800"; with the jobs
			// met, Price 800 and funds 500 it shows "300 needed".
			if (p.UnlockValue > _vehicle.Jobs) {
				(lock1.Widgets[0] as UILabel).text = (p.UnlockValue - _vehicle.Jobs).ToString() + " jobs, $" +p.Price;
			} else if (p.Price > _local.Funds) {
				(lock1.Widgets[0] as UILabel).text = (p.Price - _local.Funds).ToString() + " needed";
			} else if (p.Price < 0) { 
				(lock1.Widgets[0] as UILabel).text = string.Empty;
			}  else { 
				(lock1.Widgets[0] as UILabel).text = string.Empty;
			}
		}

		// The IAP button shows only for unowned paints that have an IAP id.
		BuyIAP.SetActive (!string.IsNullOrEmpty(p.IAPId) && !p.Owned);

		Locked.SetActive(locked && !p.Owned);
		BuySellBtn.isEnabled = (!p.Owned && !locked);
		BuySellBtn.UpdateColor (true);

		_vim.SetPaint (p);
	}

	public VehicleInputManager VIM {
		set { 
			_vim = value;
		}
	}

	#endregion
}
