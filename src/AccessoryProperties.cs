using UnityEngine;

/// <summary>
/// An accessory of a vehicle, listed in VehicleInputManager.Accessories. It fits in one slot, and
/// Model (if any) is the part shown on the vehicle while it is fitted.
/// </summary>
public class AccessoryProperties : MonoBehaviour {
	public int ID = -1;
	public string Name;
	public string IAPId;
	public int Price;
	public int UnlockValue;
	public AccessoryType Slot;
	public GameObject Model;

	private LocalPlayer _local;

	public bool Owned
	{
		get
		{
			if(_local == null)
				_local = LocalPlayer.Instance();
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
}
