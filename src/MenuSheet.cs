/*
 * Base class for menu pages. Each page shows or hides its Objs, receives the manager, API, player
 * and game data through Initialize, and asks MenuSheetManager to switch to a neighbouring sheet
 * with camera path timing.
 */
using UnityEngine;


public class MenuSheet : MonoBehaviour {
	
	public GameObject[] Objs;
	
	public MenuSheet NextSheet;
	public MenuSheet PrevSheet;
	
	public CameraPathAnimator NextAnim;
	public CameraPathBezierAnimator NextAnim_;
	public bool ReverseNextAnim;
	
	public CameraPathAnimator PrevAnim;
	public CameraPathBezierAnimator PrevAnim_;
	public bool ReversePrevAnim;
	
	protected MenuSheetManager _manager;
	protected LocalPlayer _local;
	protected APIManager _api;
	
	protected bool _sheetVisible = false;
	
	protected GameDataProperties _data;

	protected virtual void Awake()
	{
		// The manager is found in the parents so it is set before Initialize runs, and every sheet
		// starts hidden.
		_manager = GetComponentInParent<MenuSheetManager>();
		DeactivateSheet();
	}

	protected virtual void OnDestroy()
	{
	}

	public virtual void Initialize(MenuSheetManager mgr, APIManager api, LocalPlayer local, GameDataProperties gd)
	{
		_manager = mgr;
		_api = api;
		_local = local;
		_data = gd;
	}

	public virtual void ActivateSheet()
	{
		foreach(GameObject go in Objs)
		{
			go.SetActive(true);	
		}
	}
	
	public virtual void DeactivateSheet()
	{
		foreach(GameObject go in Objs)
		{
			go.SetActive(false);	
		}
		_sheetVisible = false;		
	}
	
	public virtual void OnFadeInStarted()
	{
	}
	
	public virtual void OnFadeInCompleted()
	{
		// _sheetVisible becomes true only once fade-in completes, and DeactivateSheet clears it.
		_sheetVisible = true;
	}
	
	public virtual void OnFadeOutStarted()
	{
	}
	
	public virtual void OnNextButton()
	{
		if( NextSheet != null )
		{
			// The transition time is NextAnim's duration, or 0 without one. The bezier path is
			// reversed only when the manager accepts the switch.
			if( _manager.ActivateSheet(NextSheet,false, NextAnim == null ? 0 : NextAnim.animationDuration ) )
			{
				if( NextAnim_ != null )
				{
					NextAnim_.Reverse();
				}
			}
		}
	}
	
	public virtual void OnPrevButton()
	{
		// BackRequest is set before the PrevSheet check, so it is set even when there is no
		// previous sheet.
		SheetPathManager._instance.BackRequest = 1;
		if( PrevSheet != null )
		{
			_manager.ActivateSheet(PrevSheet,false, 0);
		}
	}

	protected virtual void Start () {
	}
	
	protected virtual void Update () {
	}
}
