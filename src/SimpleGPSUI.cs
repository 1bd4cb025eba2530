/*
 * Shows a pause-time navigation popup for one vehicle. Show saves the job's destination company,
 * disables the vehicle camera script and picks the job button or the no-job button. It fills up to
 * two pickup slots, fades the panel in and freezes time and audio. Each navigate handler forwards
 * the choice to the game manager and then calls OnCancel. OnCancel re-enables the camera and fades
 * out, and only when the fade ends does it hide the panel and unfreeze. _done blocks a second
 * choice during that fade.
 */
using UnityEngine;

public class SimpleGPSUI : MonoBehaviour {
	
	public GameObject NoJobBtn;
	public GameObject HasJobBtn;
	public WidgetHelper[] PUs;

	protected CTSGameManager _cgm;
    protected Job _job;
	
	protected bool _done;
	

	
	public void OnCancel()
	{
		// Reads _cgm directly, so Show (which fills it through CGM) must run before any cancel or
		// navigate call.
		_done = true;
		VehicleInputManager m = _cgm.LocalVehicle.GetComponent<VehicleInputManager>();
		if (m != null)
			m.CameraScript.enabled = true;
		
		TweenAlpha ta = this.GetComponent<TweenAlpha>();
		// Hiding and unpausing wait for the reverse fade, so the game stays frozen while the panel
		// fades out.
		ta.SetOnFinished( delegate {
			this.gameObject.SetActive(false);
			Time.timeScale = 1.0f;
			AudioListener.pause = false;
		});
		ta.PlayReverse();
	}
	
	public void OnNavigateFuel()
	{
		if (!_done){
			_cgm.OnNavigateToFuel();
			OnCancel();
		}
	}
	
	public void OnNavigateJob()
	{
		if (!_done){
			_cgm.OnNavigateToJob();
			OnCancel();
		}
	}
	
	public void OnNavigatePU()
	{
		if (!_done)
		{
			// The route comes from the Tag that Show put on the pressed slot. Cleared slots hold
			// null and are disabled.
			IWManager.IWRouteData destination = UIButton.current.GetComponent<Tag>().ObjectValue as IWManager.IWRouteData;
			_cgm.OnNavigateToPU(destination);
			OnCancel();
		}
	}

	public void Show(Job j, IWManager.IWRouteData[] ard, string[] names, string[] icons)
	{
        if (j != null && j.DestinationCompanyIcon != null && j.DestinationCompany != null)
        {
            // The values are persisted and read back when the job button is filled below. A job
            // missing either field therefore shows the last saved company.
            PlayerPrefs.SetString("DestinationCompanyIcon", j.DestinationCompanyIcon);
            PlayerPrefs.SetString("DestinationCompany", j.DestinationCompany);
        }

		_done = false;
        _job = j;
		VehicleInputManager m = CGM.VIM;
		if (m != null)
			m.CameraScript.enabled = false;
	
		HasJobBtn.SetActive(j != null);
		// The no-job button appears only when there is no job and at least one route exists.
		NoJobBtn.SetActive(j == null && ard != null && ard.Length > 0);
		
		if (j == null)
		{
			if (ard != null && ard.Length > 0){
				// The first ard.Length slots get an icon, a name and a distance of (path.size - 1)
				// * 6 km; for example, a path of 5 points gives "24km". The loop below blanks and
				// disables the rest up to slot 2.
				int k = 0;
				for(; k < ard.Length; k++)
				{
					(PUs[k].Widgets[0] as UISprite).spriteName = icons[k];
					(PUs[k].Widgets[1] as UILabel).text = names[k] + ", " + ((ard[k].path.size - 1) * 6).ToString()+"km";
					PUs[k].GetComponent<Tag>().ObjectValue = ard[k];
					PUs[k].GetComponent<UIButton>().isEnabled = true;
				}
				
				for(; k < 2; k++)
				{
					(PUs[k].Widgets[0] as UISprite).spriteName = "Empty";
					(PUs[k].Widgets[1] as UILabel).text = string.Empty;
					PUs[k].GetComponent<Tag>().ObjectValue = null;
					PUs[k].GetComponent<UIButton>().isEnabled = false;
				}
			}
		}
		else
		{
            WidgetHelper wh = HasJobBtn.GetComponent<WidgetHelper>();
            (wh.Widgets[0] as UISprite).spriteName = PlayerPrefs.GetString("DestinationCompanyIcon");
            (wh.Widgets[1] as UILabel).text = PlayerPrefs.GetString("DestinationCompany");
		}

		// Alpha starts at 0 before activation so the panel doesn't flash at full opacity before
		// the tween.
		UIPanel up = this.GetComponent<UIPanel>();
		up.alpha = 0.0f;
		this.gameObject.SetActive(true);
		
		TweenAlpha ta = this.GetComponent<TweenAlpha>();
		// Removes any hide-and-unpause callback left by an earlier OnCancel, then restarts the
		// fade-in from the start.
		ta.onFinished.Clear();
		ta.ResetToBeginning();
		ta.Play();
		
		Time.timeScale = 0.0f;
		AudioListener.pause = true;
	}
	
	/// <summary>
	/// Resolves the game manager lazily on first use and caches it in _cgm.
	/// </summary>
	protected CTSGameManager CGM
	{
		get {
			if (_cgm == null)
				_cgm = GameManager.Instance() as CTSGameManager;
			return _cgm;
		}
	}
}
