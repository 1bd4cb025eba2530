/*
 * Shop entry for a vehicle paint whose ownership is read from and written to the local player's
 * item list by ID.
 */
using UnityEngine;
using unibill;


public class PaintProperties : MonoBehaviour {

	// Unity
	public string Name;
	public int ID = -1;
	public string IAPId;
	public int Price;
	public int UnlockValue;
	public Material Mat;

	private LocalPlayer _local;

	public bool Owned {
		get { 

			if (_local == null) {
				_local = LocalPlayer.Instance();
			}

			// ID 0 always counts as owned, and the setter ignores IDs of zero or below.
			return (ID == 0 || _local.IsItem(ID));
		}

	    set {

			if (_local == null) {
				_local = LocalPlayer.Instance();
			}

	        if (ID > 0) {
				if( value ) {
					_local.AddItem( ID );
				} else {
					_local.RemoveItem( ID );
				}
	        }
	    }
	}

}
