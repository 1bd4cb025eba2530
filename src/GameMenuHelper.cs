/*
 * Holds references to the in-game menu's buttons, labels and panels, and exposes the most recently
 * awakened instance through Instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameMenuHelper : MonoBehaviour {
	public UIButton ExitButton;
	public UIButton QuitYes;
	public UIButton QuitNo;
	public UIButton QuitApp;
	public UIButton HelpButton;
	public UIButton DriverCamera;
	public UIButton DevCompleteMission;
	public GameObject QuitConfirm;
	public UILabel CameraName;
	public UIButton Headlights;
	public UIButton GPS;
	public UIButton Trailer;
	public UILabel Debug;
	public JobDestinationUI JobDest;
	public UIButton TakeJobBtn;
	public UILabel RouteDistance;
	public UILabel Funds;
	public UISlider Fuel;
	public UIButton FuelBtn;
	public BuyFuelUI BuyFuel;
	public SimpleGPSUI SimpleGPS;
	public HelpUI Help;
	public RewardUI Reward;
	public UIButton CruiseControl;
	public GameObject Network;

	private static GameMenuHelper _instance;
	
	public static GameMenuHelper Instance {
		get {
			return _instance;
		}
	}
	
	void Awake()
	{
		// Empties the onClick lists of these six buttons, so they start with no handlers.
		ExitButton.onClick.Clear();
		QuitNo.onClick.Clear();
		QuitYes.onClick.Clear();
		QuitApp.onClick.Clear();
		DriverCamera.onClick.Clear();
		DevCompleteMission.onClick.Clear();
		_instance = this;
	}
}
