/*
 * Lists the current vehicle's accessories as tiles in a grid, sorted by slot, then by jobs needed,
 * then by price. ActivateSheet fetches the vehicle, and OnFadeInStarted rebuilds the tiles from
 * the list that VIM must have set, then marks _init. The next Update lays out the grid and centres
 * on a tile. Each finished centring sets _current, refreshes the button and lock text, and
 * previews that accessory's model. DeactivateSheet puts the fitted models back and saves.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists the current vehicle's accessories in a centring grid. The centred one is previewed on the
/// vehicle. The button buys it (which fits it), then fits it in its slot or takes it off.
/// </summary>
public class AccessoriesSheet : CTSMenuSheet {

	public GameObject MenuItemPrefab;

	public UIGrid Grid;
	public UICenterOnChild CoC;
	public UILabel ItemPrice;
	public UIButton BuySellBtn;

	// Unity Colors
	public Color CenteredColor;
	public Color DefaultColor;

	// private internal vars
	private bool _init;
	private Transform _initialCenterOn;

	/// <summary>
	/// This is set only when a tile finishes centring, and it is cleared on each fade-in.
	/// </summary>
	private AccessoryProperties _current;
	private VehicleProperties _vehicle;
	private VehicleInputManager _vim;

	public override void ActivateSheet() {
		base.ActivateSheet();

		_vehicle = _data.GetVehicle(_local.VehicleID);
	}

	protected override void Awake() {
		base.Awake();

		CoC.onFinished += OnCenterFinished;
	}

	public override void DeactivateSheet() {
		base.DeactivateSheet();

		if (_vim != null && _vehicle != null) {
			// ShowModels(null) undoes the preview, so only the fitted accessory in each slot stays
			// visible.
			ShowModels(null);
			_local.Save(_data);
		}
	}

	protected override string GetActiveIAPItem() {
		if (_current != null && !string.IsNullOrEmpty(_current.IAPId)) {
			return _current.IAPId;
		}

		return base.GetActiveIAPItem();
	}

	private bool IsFitted(AccessoryProperties p) {
		return _vehicle.GetAccessory(p.Slot) == p.ID;
	}

	// Too few jobs, too few funds, or a negative price (not for sale).
	private bool IsLocked(AccessoryProperties p) {
		// For example, with UnlockValue 5 and Jobs 3 the item is locked, and with Price 200 and
		// Funds 150 it is also locked.
		return p.UnlockValue > _vehicle.Jobs || p.Price > _local.Funds || p.Price < 0;
	}

	public void OnBuyIAP() {
		DoBuyIAP(_current.IAPId);
	}

	public override void OnBuyIAPCompleted(APIResponse r) {
		base.OnBuyIAPCompleted(r);

		if (r.IsResponseSuccess()) {
			UpdateBuySellInfo(_current);
		}
	}

	public void OnBuySellButton() {
		if (_current.Owned) {
			bool fitted = IsFitted(_current);
			// Writing 0 into the slot takes the accessory off, and writing the ID fits it.
			_vehicle.SetAccessory(_current.Slot, fitted ? 0 : _current.ID);
			_manager.Notification.Add((fitted ? "You took off '" : "You fitted '") + _current.Name + "'", false);
		} else if (!IsLocked(_current)) {
			// Buying marks the item owned, subtracts its price from the funds and fits it straight
			// away.
			_current.Owned = true;
			_local.Funds = _local.Funds - _current.Price;
			_vehicle.SetAccessory(_current.Slot, _current.ID);
			_manager.Notification.Add("You bought '" + _current.Name + "'", true);
			UpdateFunds();
		}

		_local.Save(_data);
		UpdateBuySellInfo(_current);
	}

	private void OnCenterFinished() {
		GameObject go = CoC.centeredObject;
		if (go != null) {
			Tag t = go.GetComponent<Tag>();
			if (t != null) {

				// reset labels
				for (int i = 0; i < Grid.transform.childCount; ++i) {
					Grid.transform.GetChild(i).GetComponentInChildren<UILabel>().color = DefaultColor;
				}

				// set label of the centered object
				go.GetComponentInChildren<UILabel>().color = CenteredColor;

				_current = t.ObjectValue as AccessoryProperties;
				UpdateBuySellInfo(_current);
			}
		}
	}

	public override void OnFadeInStarted() {
		base.OnFadeInStarted();

		foreach (Transform tile in Grid.GetChildList()) {
			DestroyImmediate(tile.gameObject);
		}

		_current = null;
		_initialCenterOn = null;
		BuySellBtn.isEnabled = false;

		List<AccessoryProperties> items = new List<AccessoryProperties>(_vim.Accessories);
		// Each rule compares by subtraction, so slot 1 sorts before slot 3, and within a slot 2
		// jobs sorts before 5. Price only breaks the remaining ties.
		items.Sort(delegate(AccessoryProperties x, AccessoryProperties y) {
			if (x.Slot != y.Slot) {
				return (int)x.Slot - (int)y.Slot;
			} else if (x.UnlockValue != y.UnlockValue) {
				return x.UnlockValue - y.UnlockValue;
			} else {
				return x.Price - y.Price;
			}
		});

		foreach (AccessoryProperties item in items) {
			GameObject tile = Instantiate(MenuItemPrefab) as GameObject;
			tile.transform.SetParent(Grid.transform);
			tile.transform.localScale = Vector3.one;
			tile.transform.GetChild(0).GetComponent<UILabel>().text = item.Name;
			tile.GetComponent<Tag>().ObjectValue = item;

			// centre on the last fitted accessory, else on the first one
			if (_initialCenterOn == null || IsFitted(item)) {
				_initialCenterOn = tile.transform;
			}
		}

		_init = true;
	}

	// Shows p's model alone in p's slot; with null, shows the fitted accessories.
	private void ShowModels(AccessoryProperties p) {
		foreach (AccessoryProperties a in _vim.Accessories) {
			if (a.Model != null && (p == null || a.Slot == p.Slot)) {
				a.Model.SetActive(p == null ? IsFitted(a) : a == p);
			}
		}
	}

	protected override void Update() {
		base.Update();

		// The layout and centring wait for the Update after fade-in, and _init makes them run once
		// per fade-in.
		if (_init) {
			_init = false;
			NGUITools.FindInParents<UIPanel>(Grid.gameObject).UpdateAnchors();
			Grid.Reposition();
			if (_initialCenterOn != null) {
				CoC.CenterOn(_initialCenterOn);
			}
		}
	}

	private void UpdateBuySellInfo(AccessoryProperties p) {

		bool locked = IsLocked(p);

		UILabel buySellLbl = BuySellBtn.GetComponentInChildren<UILabel>();
		if (p.Owned) {
			buySellLbl.text = IsFitted(p) ? "Remove" : "Fit";
			buySellLbl.color = DefaultColor;
			ItemPrice.text = string.Empty;
		} else {
			buySellLbl.text = "Buy";
			buySellLbl.color = Color.green;
			// A price of 0 or below shows no price text.
			ItemPrice.text = p.Price > 0 ? p.Price.ToString() : string.Empty;

			// set the text of the lock message
			UILabel lockLbl = Locked.GetComponent<WidgetHelper>().Widgets[0] as UILabel;
			if (p.UnlockValue > _vehicle.Jobs) {
				// For example, UnlockValue 10, Jobs 7 and Price 500 give "3 jobs, $500", while
				// Price 500 with Funds 320 gives "180 needed".
				lockLbl.text = (p.UnlockValue - _vehicle.Jobs).ToString() + " jobs, $" + p.Price;
			} else if (p.Price > _local.Funds) {
				lockLbl.text = (p.Price - _local.Funds).ToString() + " needed";
			} else {
				lockLbl.text = string.Empty;
			}
		}

		BuyIAP.SetActive(!string.IsNullOrEmpty(p.IAPId) && !p.Owned);

		Locked.SetActive(locked && !p.Owned);
		// An owned item can always be fitted or removed, but an unowned one can be bought only
		// when it is unlocked.
		BuySellBtn.isEnabled = (p.Owned || !locked);
		BuySellBtn.UpdateColor(true);

		ShowModels(p);
	}

	public VehicleInputManager VIM {
		set {
			_vim = value;
		}
	}
}
