/*
 * Holds an engine's store and tuning data, and reads or writes its ownership through the local
 * player's item list.
 */
using UnityEngine;

public class EngineProperties : MonoBehaviour {
	public int ID = -1;
	public bool Owned
	{
		get
		{
			if(_local == null)
				_local = LocalPlayer.Instance();
			// ID 0 always counts as owned, while the setter only adds or removes items for IDs
			// above 0.
			return ID == 0 || _local.IsItem(ID);
		}
		set
		{
			if(_local == null)
				_local = LocalPlayer.Instance();
			if(ID > 0)
			{
				if(value)
					_local.AddItem(ID);
				else
					_local.RemoveItem(ID);
			}
		}
	}
	public string Name;
	public int Price;
	public string IAPId;
	public int UnlockValue;
	public TorqueCurveData[] TorqueCurve;
	public float[] Gears;
	public float FinalDrive;
	public float ShiftTime = 0.5f;
	public float FuelConsumption;
	public float Tank;
	
	private LocalPlayer _local;
}
