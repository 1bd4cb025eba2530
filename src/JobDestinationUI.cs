/*
 * Shows a job's possible destinations as a pooled list of toggles and turns the chosen one into
 * the job's destination. Initialize returns the old rows to the "jd" cache, builds one row per
 * allowed destination, disables the vehicle camera script and activates the panel. The next Update
 * lays out the grid, switches on the first row and starts a coroutine that resets the scroll view.
 * Toggle callbacks keep _selectedIdx and _jd on the highlighted row. OnTakeJob and OnCancelJob
 * both hide the panel and turn the camera script back on.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class JobDestinationUI : MonoBehaviour
{
	public GameObject DestinationPrefab;
	public UILabel Description;
	public UILabel Weight;
	public UIGrid Grid;
	public Color HeavyColor;
	public Color MediumColor;
	public UnityEngine.Sprite Selectedsprite;
	public Transform CacheParent;

	private bool _init;
	/// <summary>
	/// Toggle of the first row built by Initialize; Update switches it on once the grid has been
	/// laid out.
	/// </summary>
	private UIToggle _selected;
	private CTSGameManager _cgm;
	private Job _job;
	private IWCargoCenter _cc;
	private CargoBase _cb;
	private JobDestination _jd;
    /// <summary>
    /// Idx of the highlighted destination, not its position in the grid; OnTakeJob reads it.
    /// </summary>
    private int _selectedIdx;

    /// <summary>
    /// Filled lazily by CompanyToIcon.
    /// </summary>
    private Dictionary<string, string> _comp2icon = new Dictionary<string, string>();

    /// <summary>
    /// Returns every grid row to the "jd" cache that Initialize draws from, and leaves the fade
    /// tween disabled. It uses _cgm, so Initialize sets _cgm before calling this.
    /// </summary>
    void Clear()
    {
        _selected = null;

        TweenAlpha ta = GetComponent<TweenAlpha>();
        ta.from = 0.0f;
        ta.to = 1.0f;
        ta.enabled = false;

        // Children are copied out first because moving them to CacheParent inside a loop over
        // Grid.transform would shift childCount and the child indices.
        List<Transform> childs = new List<Transform>();
        for (int i = 0; i < Grid.transform.childCount; ++i)
        {
            childs.Add(Grid.transform.GetChild(i));
        }

        foreach (Transform child in childs)
        {
            _cgm.ReleaseCacheObject("jd", child.gameObject);
            child.parent = CacheParent;
        }
    }

    /// <summary>
    /// Drops any text up to the first colon and maps the rest to a sprite name, so "X: Y" looks up
    /// "Y". A colon at position 0 is not stripped, and a name with no entry gives "Empty".
    /// </summary>
    public string FindSpriteName(string name)
    {
        int p = name.IndexOf(":");
        if (p > 0)
        {
            name = name.Substring(p + 1).TrimStart();
        }

        if (CompanyToIcon.ContainsKey(name))
        {
            return CompanyToIcon[name];
        }
        return "Empty";
    }

    //Initialize
    public void Initialize(Job j, IWCargoCenter cc, CargoBase cb)
    {
        if (_cgm == null)
        {
            _cgm = GameManager.Instance() as CTSGameManager;
        }

        _job = j;
        _cc = cc;
        _cb = cb;

        Clear();

        //update general informatino
        Weight.text = j.Weight.ToString() + "kg";

        // The thresholds are inclusive: 10000 and above is heavy, 5000 to 9999 is medium, so 7500
        // shows MediumColor.
        if (j.Weight >= 10000)
        {
            Weight.color = HeavyColor;
        }
        else if (j.Weight >= 5000)
        {
            Weight.color = MediumColor;
        }
        else
        {
            Weight.color = Color.white;
        }

        Description.text = "'" + j.Name + "' to:";

        //populate possible destinations
        IEnumerator<JobDestination> destItR = j.Destinations.GetEnumerator();
        int counter = -1;
        while (destItR.MoveNext())
        {
            JobDestination dest = destItR.Current;

            // Destinations with these Idx values get no row.
            if (dest.Idx == -1|| dest.Idx == 20 || dest.Idx == 37 || dest.Idx == 46)
            {
                continue;
            }

            GameObject clone = _cgm.CreateCacheObject("jd", DestinationPrefab, Vector3.zero, Quaternion.identity);
            clone.transform.parent = Grid.transform;
            // Setting the parent keeps the world transform, so the local position, rotation and
            // scale are reset to seat the pooled row in the grid.
            clone.transform.localPosition = Vector3.zero;
            clone.transform.localRotation = Quaternion.identity;
            clone.transform.localScale = Vector3.one;

            // Widgets are read by position: sprite, name, distance, reward. Distance and reward
            // are shown scaled, so a Simpledistance of 12 shows "72km" and a Reward of 150 shows
            // "$450".
            WidgetHelper wh = clone.GetComponent<WidgetHelper>();

            (wh.Widgets[0] as UISprite).spriteName = FindSpriteName(dest.Name);
            (wh.Widgets[1] as UILabel).text = dest.Name;
            (wh.Widgets[2] as UILabel).text = (dest.Simpledistance * 6).ToString() + "km";
            (wh.Widgets[3] as UILabel).text = "$" + (dest.Reward * 3).ToString();


            // The tag carries the destination's Idx and object, so OnSelectionChanged can read the
            // selection back from the toggle.
            Tag tag = clone.GetComponent<Tag>();
            tag.IntValue = dest.Idx;
            tag.ObjectValue = dest;


            UIToggle utggl = clone.GetComponent<UIToggle>();

            // Counts only the rows actually built, so it runs 0, 1, 2 and so on even when
            // destinations were skipped.
            wh.Index = ++counter;

            // A pooled row may still hold the delegate from an earlier use; clearing first leaves
            // one callback per toggle.
            utggl.onChange.Clear();
            utggl.onChange.Add(new EventDelegate(OnSelectionChanged));
            
            // Only the first row built becomes the default selection.
            if (_selected == null)
            {
                _selected = utggl;
                _jd = dest;
            }
        }

        // The camera script stays off while the panel is open; OnCancelJob and OnTakeJob turn it
        // back on.
        VehicleInputManager vim = _cgm.VIM;
        if (vim != null)
        {
            vim.CameraScript.enabled = false;
        }

        gameObject.SetActive(true);
        // Layout and the default selection wait for the next Update.
        _init = true;
    }

    public void OnCancelJob()
    {
        gameObject.SetActive(false);

        VehicleInputManager vim = _cgm.VIM;
        if (vim != null)
        {
            vim.CameraScript.enabled = true;
        }
    }

    /// <summary>
    /// UIToggle.current is the toggle that raised the event. Switching on stores its tagged Idx and
    /// destination and shows its Highlight child; switching off only hides that highlight.
    /// </summary>
    public void OnSelectionChanged()
    {
        UIToggle utglEvt = UIToggle.current;
        
        if (utglEvt.value == true)
        {
            //on highlight, get the comp
            _selectedIdx = utglEvt.GetComponent<Tag>().IntValue;
            Debug.Log("ID : " +_selectedIdx);
            utglEvt.transform.FindChild("Highlight").gameObject.SetActive(true);
            _jd = utglEvt.GetComponent<Tag>().ObjectValue as JobDestination;
        }
        else
        {
            utglEvt.transform.FindChild("Highlight").gameObject.SetActive(false);
        }
    }

    public void OnTakeJob()
    {
        gameObject.SetActive(false);

        // Looks the destination up again from the job by the stored Idx.
        _jd = _job.GetDestinationID(_selectedIdx);
        _job.DestinationCompany = _jd.Name;
        _job.DestinationCompanyIcon = FindSpriteName(_jd.Name);


        var rdID = _selectedIdx;
        Debug.Log("RD: " + rdID);
        // DestinationCells is indexed by that same Idx, and zero vectors are skipped forward. If
        // entry 5 is zero and entry 6 is (3, 4), Destination becomes "3_4".
        Vector2 destinationCell = SheetPathManager._instance.DestinationCells[rdID];
        while (destinationCell == Vector2.zero)
        {
            rdID++;
            destinationCell = SheetPathManager._instance.DestinationCells[rdID];
        }
        
        _job.Destination = destinationCell.x + "_" + destinationCell.y;
        _cgm.OnTakeJobDestination(_job, _jd, _cc, _cb);
        // Records the chosen destination's Idx through the JobDestination property and writes the
        // list back to the player.
        var usedDestinations = LocalPlayer.Instance().UsedDestinations;
        usedDestinations.Add(JobDestination.Idx);
        LocalPlayer.Instance().UsedDestinations = usedDestinations;

        Debug.Log(_jd.Idx + " " + _job.Destination + " " + _jd + " " + _cc + " " + _cb);
        VehicleInputManager vim = _cgm.VIM;
        if (vim != null)
        {
            vim.CameraScript.enabled = true;
        }
    }

    /// <summary>
    /// Waits for two frame ends so the scroll view resets against the repositioned grid, then
    /// enables the alpha tween from 1 to 1.
    /// </summary>
    IEnumerator ResetScrollview()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        UIScrollView sv = Grid.GetComponentInParent<UIScrollView>();
        sv.ResetPosition();

        TweenAlpha ta = GetComponent<TweenAlpha>();
        ta.from = 1.0f;
        ta.to = 1.0f;
        ta.enabled = true;
    }

    void Update()
    {
        // Runs once per Initialize: the anchors are updated before Grid.Reposition, and then the
        // default row is switched on.
        if (_init)
        {
            _init = false;

            NGUITools.FindInParents<UIPanel>(Grid.gameObject).UpdateAnchors();

            Grid.Reposition();
            if (_selected != null)
            {
				_selected.value = true;            
            }

            StartCoroutine(ResetScrollview());
        }
    }

    /// <summary>
    /// Maps destination display names to sprite names. It is filled only while empty, so each Add
    /// runs once per component.
    /// </summary>
    Dictionary<string, string> CompanyToIcon
    {
        get
        {
            if (_comp2icon.Count == 0)
            {
                _comp2icon.Add("Joe's Machinery", "joes_machinery_logo");
                _comp2icon.Add("Easy Materials", "easy_materials_logo");
                _comp2icon.Add("Flints Food & Drinks", "flints_food_and_drinks_logo");
                _comp2icon.Add("Epic Logistics", "epic_logistics_logo");
                _comp2icon.Add("Nice Construction", "nice_construction_logo");
                _comp2icon.Add("Trier Petroleum", "trier_petroleum_logo");
                _comp2icon.Add("Fruity Fruits CO", "FuityFruits_co_logo");
                _comp2icon.Add("Fast Cars Dealership", "fast_cars_dealership_logo");
                _comp2icon.Add("Alfred Farms", "alfred_farms_logo");
                _comp2icon.Add("CTS Logistics", "CTS_logistics_logo");
                _comp2icon.Add("Sparky Electronics", "Sparky_electronics_logo");
                _comp2icon.Add("Luigi's Vehicles", "Luigis_vehicles_logo");
                _comp2icon.Add("Vato Home Electronics", "Vato_Home_electronics_logo");
                _comp2icon.Add("Muddy Tipper CO", "Muddy_Tipper_CO_logo");
                _comp2icon.Add("UnderHill Logistics", "Underhill_logistics_logo"); 
                _comp2icon.Add("Ger Highway CO", "Ger_highway_CO_logo");
                _comp2icon.Add("Custom Cars CO", "Custom_Cars_CO_logo");

            }

            return _comp2icon;
        }

    }
    public Job Job
    {
        get
        {
            return _job;
        }
    }

    /// <summary>
    /// Follows the selection, so it reflects the highlighted row until OnTakeJob resolves it again.
    /// </summary>
    public JobDestination JobDestination
    {
        get
        {
            return _jd;
        }
    }
}
