/*
 * Builds a level-select menu from thirty preset level buttons and locks each level above the saved
 * completion mark plus one. Clicking a level saves its zero-based index in PlayerPrefs and starts
 * play. SetCompleteLv later reads that index back to raise the mark, so a level must be selected
 * before its completion is recorded.
 */
using UnityEngine;

public class LevelControl : MonoBehaviour 
{
	private const string TAG_SELECT_LV = "cur_sel_lv";
	private const string TAG_COMPLETE_LV = "cur_complete_lv";
	public GameObject levelMenu;
	public GameObject[] Level;
	public Transform parent;
	public WelcomeSheet welcomesheet_;

	private int level;


	private static LevelControl _instance;
	public static LevelControl Instance {
		get{
			return _instance;
		}
	}

	void Awake()
	{
		_instance = this;
	}
	void Start()
	{
		for (int i = 0; i < 30; i++)
		{
			level = i + 1;
			GameObject item = Level[i];
			item.name = "Item" + item.transform.Find ("LevelNum").GetComponent<UILabel> ().text;
			bool isLock = false;
			int lv = GetCompleteLv ();
			// With a completion mark of 2, levels 1 to 3 unlock and levels 4 onward lock.
			if (level -1  <= lv)
			{
				isLock = false;
			}
			else 
			{
				isLock = true;
			}
			item.GetComponent<LockItem>().SetLockItemInfo (isLock);
			UIEventListener.Get(item).onClick = OnButtonClick;


		}
		levelMenu.SetActive (false);      
	}

	public void OpenLevelMenu()
	{
		levelMenu.SetActive (true);
	}

	public void CloseLevelMenu()
	{
		levelMenu.SetActive(false);
	}
	// Update is called once per frame
	void Update () {
	
	}

	public void OnButtonClick(GameObject _obj)
	{
		// Drops the four-character "Item" prefix set in Start, so "Item7" yields 7, which is saved
		// as index 6.
		string _str = _obj.name.Substring (4);
		int cur_lv = int.Parse (_str);


		SetSelectedLv (cur_lv - 1);

		CloseLevelMenu ();
		welcomesheet_.StartPlayGame ();

	}

	private void SetSelectedLv(int _lv)
	{
		PlayerPrefs.SetInt (TAG_SELECT_LV, _lv);

	}
	public static int GetSelectedLv()
	{
		return PlayerPrefs.GetInt(TAG_SELECT_LV, 0);
	}


	public static void SetCompleteLv()
	{
		int cur_sel_lv = GetSelectedLv ();
		cur_sel_lv ++;
		// Stores the selected index plus one and never lowers the mark, so replaying an earlier
		// level keeps the higher value.
		PlayerPrefs.SetInt (TAG_COMPLETE_LV, Mathf.Max (cur_sel_lv, PlayerPrefs.GetInt (TAG_COMPLETE_LV, 0)));
	}

	int GetCompleteLv()
	{
		return PlayerPrefs.GetInt(TAG_COMPLETE_LV, 0);
	}
}
