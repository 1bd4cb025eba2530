/*
 * Runs a shop menu sheet for in-app purchases. Awake subscribes to the centering widget's finish
 * event and indexes each child of IAPParent by name. IsOwned uses that index to decide whether a
 * product is already owned. On fade-in the sheet destroys the grid's children and raises a
 * one-shot flag. The next Update consumes the flag to re-lay out the panel and centre the grid.
 * Restore goes straight to Unibill's restoreTransactions.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShopSheet : CTSMenuSheet
{
	//Public ->

	//IAP Purchase
	public Transform IAPParent;
	public UILabel IAPDescription;
	public UILabel IAPPrice;
	public GameObject MenuItemPrefab;
    public UIGrid Grid;
	public UICenterOnChild CoC;
	public Color CenteredColor;
	public Color DefaultColor;
	public string DefaultItem;

    private bool _init = false;

	//IAP Dictionary
	private Dictionary<string,GameObject> _iapObjects = new Dictionary<string,GameObject>();
	private Transform _initialCenterOn;
	
	protected override void Awake()
	{
		base.Awake();

		CoC.onFinished += OnCenterFinished;
		
		//Store all available IAP object for quick access
		for(int i = 0; i < IAPParent.childCount; i++)
		{
			Transform t = IAPParent.GetChild(i);
            // Keys are the child object names, so IsOwned expects product ids to match them;
            // Dictionary.Add throws if two children share a name.
            _iapObjects.Add(t.name, t.gameObject);
		}
	}
	
	public override void DeactivateSheet()
	{
		base.DeactivateSheet();
	}

    /// <summary>
    /// Returns false for an unknown id or an entry without IAPData. Otherwise it short-circuits to
    /// true on the first listed vehicle that _data marks Owned, or the first listed item that
    /// _local recognises.
    /// </summary>
    bool IsOwned(string iapid)
    {
        if (_iapObjects.ContainsKey(iapid))
        {
            IAPData d = _iapObjects[iapid].GetComponent<IAPData>();
            if (d != null)
            { 
                if (d.Vehicles != null)
                    foreach (int id in d.Vehicles)
                    {
                        if (_data.GetVehicle(id).Owned)
                            return true;
                    }
                if (d.Items != null)
                    foreach (int id in d.Items)
                    {
                        if (_local.IsItem(id))
                            return true;
                    }
            }
        }
		return false;
    }

	//IAP Handling
	public override void OnBuyIAPCompleted(APIResponse r)
	{	
	}

    void OnCenterFinished()
    {
        GameObject centered = CoC.centeredObject;
        if (centered != null)
        {
        }
    }

	public override void OnFadeInStarted()
	{
		base.OnFadeInStarted();

        // DestroyImmediate removes the old entries in this frame, before Update runs
        // Grid.Reposition on the flag.
        foreach (Transform t in Grid.GetChildList())
        {
            DestroyImmediate(t.gameObject);
        }
		BuyIAP.SetActive(true);
        _init = true;
	}
	
	public void OnPurchase()
	{
	}
		
	public void OnRestorePurchases()
	{
		unibill.Unibiller.restoreTransactions();
	}

	protected override void Update()
	{
		base.Update();
        // Clearing the flag first makes this layout pass run once per fade-in. Anchors are
        // refreshed before the grid repositions, and centering comes last because it depends on
        // the repositioned children.
        if (_init)
        {
            _init = false;
            NGUITools.FindInParents<UIPanel>(Grid.gameObject).UpdateAnchors();
            Grid.Reposition();
            CoC.CenterOn(_initialCenterOn);
        }
    }
}
