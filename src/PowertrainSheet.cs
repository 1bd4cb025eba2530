/*
 * Menu sheet that lists the current vehicle's engines in a centering scroll grid and drives the
 * buy button from whichever engine is centered. ActivateSheet loads the vehicle, OnFadeInStarted
 * rebuilds the grid items and marks the active engine, and the next Update lays out the grid and
 * centers on it. Centering fires OnCenterFinished, which recolors the labels, refreshes the buy
 * state and sets _current, the engine the buy, sell and purchase handlers act on.
 */
using UnityEngine;
using System.Collections.Generic;

public class PowertrainSheet : CTSMenuSheet {

    public GameObject MenuItemPrefab;
    public UIGrid Grid;
    public UICenterOnChild CoC;
	public UILabel ItemPrice;
	public UIButton BuySellBtn;
	public Color CenteredColor;
	public Color DefaultColor;
    public LCDEngine Engine;
    public GarageSheet Garage;

    /// <summary>
    /// Set when new grid items are built so that layout and centering wait for the next Update.
    /// </summary>
    private bool _init;
    private Transform _initialCenterOn;
	private EngineProperties _current;
	private VehicleProperties _vehicle;

    public override void ActivateSheet()
    {
        base.ActivateSheet();
		// Resolved on each activation from the profile's selected vehicle; OnFadeInStarted reads
		// it.
		_vehicle = _data.GetVehicle(_local.VehicleID);
    }

    protected override void Awake()
    {
        base.Awake();

        CoC.onFinished += OnCenterFinished;
    }

	/// <summary>
	/// Ownership always changes, but activation, the price deduction and the save happen only for
	/// the centered engine, which is always the one passed by OnBuySellButton.
	/// </summary>
	private void BuyItemCallback(int id)
	{
		var v = _vehicle.GetEngine(id);
		
		v.Owned = true;
		if (_current == v)
		{
			_vehicle.ActiveEngine = _current.ID;
			_local.Funds -= v.Price;
			UpdateBuySellInfo(_current);
			_local.Save(_data);
		}
        _manager.Notification.Add("You bought '" + v.Name + "'", true);
        UpdateFunds();
	}

	public override void DeactivateSheet()
	{
		base.DeactivateSheet();
        if (_data != null)
            _local.Save(_data);
	}

    /// <summary>
    /// Prefers the centered engine's purchase id and otherwise falls back to the base sheet's item.
    /// </summary>
    protected override string GetActiveIAPItem()
    {
        if (_current != null && !string.IsNullOrEmpty(_current.IAPId))
            return _current.IAPId;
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

    public void OnBuySellButton()
    {
        // Disabled first so a second press cannot buy twice; UpdateBuySellInfo keeps it disabled
        // once the engine is owned.
        BuySellBtn.isEnabled = false;
        Dictionary<string, object> d = new Dictionary<string, object>();
        d.Add("itemid",_current.ID);
        d.Add("id", _local.ActiveProfile.ID);
		BuyItemCallback(_current.ID);
    }

    private void OnCenterFinished()
    {
		var obj = CoC.centeredObject;
		if (obj != null)
		{
		    var tag = obj.GetComponent<Tag>();
		    if (tag != null)
		    {
				// Resets every label to the default color before highlighting the centered item.
				for (int i =0; i < Grid.transform.childCount; i++)
					Grid.transform.GetChild(i).GetComponentInChildren<UILabel>().color = DefaultColor;
				obj.GetComponentInChildren<UILabel>().color = CenteredColor;
				var p = (tag.ObjectValue as EngineProperties);
				UpdateBuySellInfo(p);
				_current = p;
		    }
		}
    }

    public override void OnFadeInStarted()
    {
        base.OnFadeInStarted();
        foreach (var child in Grid.GetChildList())
        {
            GameObject.DestroyImmediate(child.gameObject);
        }

		List<EngineProperties> list = new List<EngineProperties>(_vehicle.Engines);
		// Orders by unlock value, then price, then name; for example unlock 0 at price 500 comes
		// before unlock 0 at price 900, and both come before unlock 3.
		list.Sort(delegate(EngineProperties x, EngineProperties y)
		{
			if (x.UnlockValue == y.UnlockValue)
			{
				if (x.Price != y.Price)
					return (x.Price-y.Price);
				return x.Name.CompareTo(y.Name);
			}
			return (x.UnlockValue - y.UnlockValue);
		});

		foreach (var j in list)
        {
            var go = GameObject.Instantiate(MenuItemPrefab) as GameObject;
            go.transform.SetParent(Grid.transform);
            go.transform.localScale = Vector3.one;
            go.transform.GetChild(0).GetComponent<UILabel>().text = j.Name;
            go.GetComponent<Tag>().ObjectValue = j;

			// If no engine matches the active id, _initialCenterOn keeps its previous value.
			if (_vehicle.ActiveEngine == j.ID)
			{
				_initialCenterOn = go.transform;
            }
		}

        _init = true;
    }

	/// <summary>
	/// Clears ownership; the active engine drops to 0 only when the sold engine is the centered
	/// one.
	/// </summary>
	private void SellItemCallback(int id)
	{
		var v = _vehicle.GetEngine(id);

		v.Owned = false;
		if (_current == v)
		{
			_vehicle.ActiveEngine = 0;
			UpdateBuySellInfo(_current);
		}
		_local.Save(_data);
        _manager.Notification.Add("You sell your '" + v.Name + "'", true);
        UpdateFunds();
        _manager.Notification.Add("Transaction failed, please try again later!", false);
	}

    protected override void Update()
    {
        base.Update();

        if (_init)
        {
            _init = false;

            // Anchors are refreshed before Reposition so the new items are laid out against the
            // panel's current size before centering.
            NGUITools.FindInParents<UIPanel>(Grid.gameObject).UpdateAnchors();

            Grid.Reposition();
            CoC.CenterOn(_initialCenterOn);
        }
	}

	private void UpdateBuySellInfo(EngineProperties p)
	{
		// Locked when the vehicle has too few jobs, funds are short, or the price is negative.
		bool locked = (p.UnlockValue > _vehicle.Jobs || p.Price > _local.Funds || p.Price < 0);
		var lbl = BuySellBtn.GetComponentInChildren<UILabel>();
		
		if (p.Owned)
		{
			// Centering an owned engine makes it the vehicle's active engine.
			_vehicle.ActiveEngine = p.ID;
			
			lbl.text = "Owned";
			lbl.color = DefaultColor;
			ItemPrice.text = string.Empty;
		}
		else
		{
			lbl.text = "Buy";
			lbl.color = Color.green;
			
			if (p.Price > 0)
				ItemPrice.text = p.Price.ToString();
			else
				ItemPrice.text = string.Empty;

            // Shows the first unmet requirement: unlock 5 with 3 jobs and price 1000 gives "2
            // jobs, $1000"; price 1200 with funds 1000 gives "200 needed".
            var helper = Locked.GetComponent<WidgetHelper>();
			if (p.UnlockValue > _vehicle.Jobs)
				(helper.Widgets[0] as UILabel).text = (p.UnlockValue - _vehicle.Jobs).ToString() + " jobs, $" + p.Price;
			else if (p.Price > _local.Funds)
				(helper.Widgets[0] as UILabel).text = (p.Price-_local.Funds).ToString() + " needed";
			else if (p.Price < 0)
				(helper.Widgets[0] as UILabel).text = string.Empty;
			else
                (helper.Widgets[0] as UILabel).text = string.Empty;
		}
		
        // The purchase button appears only for unowned engines with a purchase id, and the buy
        // button is enabled only when the engine is neither owned nor locked.
        BuyIAP.SetActive(!string.IsNullOrEmpty(p.IAPId) && !p.Owned);
		Locked.SetActive(locked && !p.Owned);
		BuySellBtn.isEnabled = (!p.Owned && !locked);
		BuySellBtn.UpdateColor(true);

        Engine.SetEngine(p);
	}
}
