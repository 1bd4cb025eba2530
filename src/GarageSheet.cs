/*
 * Garage sheet that spawns the local player's vehicle at a display point when it fades in, and
 * opens the vehicles, powertrain, wheels, paints and accessories sheets. The spawned car has its
 * input disabled and its exterior objects hidden. Its stored properties are applied to the car and
 * to the LCD readout. The wheels, paints and accessories sheets receive the car's input manager.
 */
using UnityEngine;

public class GarageSheet : CTSMenuSheet {
	public UILabel FuelLevel;
	public LCDVehicle LCD;
	public MenuSheet VehiclesSheet;
	public MenuSheet PowerTrain;
	public WheelsSheet Wheels;
	public PaintsSheet Paints;
	public AccessoriesSheet Accessories;
	public Transform VehicleSpawnLocation;
	public CameraPathAnimator ToWheelsAnim;
	public CameraPathBezierAnimator ToWheelsAnim_;
	public CameraPathAnimator ToAccessoriesAnim;
	public CameraPathBezierAnimator ToAccessoriesAnim_;
	private GameObject _activeVehicle;
	/// <summary>
	/// ID of the vehicle on display, where -1 means none. The first SpawnVehicle call with any
	/// other ID spawns a vehicle.
	/// </summary>
	private int _spawnedid = -1;
	
	public void OnVehicles()
	{
		this._manager.ActivateSheet(this.VehiclesSheet, false, 0.1f);
	}
	public void OnPowertrain()
	{
		this._manager.ActivateSheet(this.PowerTrain, false, 0.1f);
	}
	
	public void OnWheels (){
		this.Wheels.VIM = this._activeVehicle.GetComponent<VehicleInputManager>();
		SheetPathManager._instance.NextSheet_ = Sheet.Wheel;
		// The switch waits for the wheels camera path's duration instead of the 0.1 used for the
		// other sheets.
		if (this._manager.ActivateSheet(this.Wheels, false, this.ToWheelsAnim_.pathTime)) {
		}
	}

	public void OnPaints()
	{
		this.Paints.VIM = this._activeVehicle.GetComponent<VehicleInputManager>();
		this._manager.ActivateSheet(this.Paints, false, 0.1f);
	}
	
	public void OnAccessories (){
		this.Accessories.VIM = this._activeVehicle.GetComponent<VehicleInputManager>();
		SheetPathManager._instance.NextSheet_ = Sheet.Accessory;
		if (this._manager.ActivateSheet(this.Accessories, false, this.ToAccessoriesAnim_.pathTime)) {
		}
	}
	
	public override void OnFadeInStarted()
	{
		base.OnFadeInStarted();
		SpawnVehicle(_local.VehicleID);
		VehicleProperties vp = _data.GetVehicle(_spawnedid);
		if(_activeVehicle != null && vp != null)
		{
			SetProperties(vp);
		}
	}
	
	private void SetProperties(VehicleProperties vp)
	{
		if(_activeVehicle != null && vp != null)
		{
			Drivetrain dt = _activeVehicle.GetComponent<Drivetrain>();
			VehicleInputManager vim = _activeVehicle.GetComponent<VehicleInputManager>();
			vim.SetProperties(vp);
			LCD.SetVehicle(vp, dt);
		}
	}
	
	/// <summary>
	/// Reapplies the properties stored for the displayed vehicle to the spawned car and the LCD.
	/// </summary>
	public void ResetProperties()
	{
		VehicleProperties vp = _data.GetVehicle(_spawnedid);
		SetProperties(vp);
	}
	
	public void SpawnVehicle(int id)
	{
		// Calling again with the same ID keeps the current car instead of respawning it.
		if(_spawnedid != id)
		{
			if(_activeVehicle != null)
				DestroyObject(_activeVehicle);
			_activeVehicle = null;
			VehicleProperties vp = _data.GetVehicle(id);
			_spawnedid = id;
			if(vp != null)
			{
				_activeVehicle = Instantiate(vp.Prefab, VehicleSpawnLocation.position,
					VehicleSpawnLocation.rotation) as GameObject;
				VehicleInputManager vim = _activeVehicle.GetComponent<VehicleInputManager>();
				// The car is shown without input, and its exterior objects are hidden.
				vim.enabled = false;
				foreach(GameObject go in vim.ExteriorObjects)
				{
					go.SetActive(false);
				}
				Drivetrain dt = _activeVehicle.GetComponent<Drivetrain>();
				dt.canStall = true;
				SetProperties(vp);				
			}
		}			
	}
}
