/*
 * Parking trigger zone that starts parking on its cargo centre when cargo enters and stops it once
 * the cargo has fully left. It notifies the game manager both times and publishes itself through
 * the static current while in use.
 */
using SRVR3;
using UnityEngine;

public class ParkingHelper : MonoBehaviour {
	public static ParkingHelper current;

	// Unity
	public IWCargoCenter CargoCenter;

	private CTSGameManager _cgm;

	public CTSGameManager CGM {
		get {
			if (_cgm == null) {
				_cgm = GameManager.Instance() as CTSGameManager;
			}

			return _cgm;
		}
	}

	private int _count;

	#region Public Methods

	private void OnTriggerEnter(Collider other) {
		
		CargoBase cargo = other.GetComponentInParent<CargoBase>();
		if (cargo != null) {
			if (_count == 0) {
				current = this;

				cargo.CargoCenter = CargoCenter;

				CargoCenter.StartParking(cargo);
				CGM.OnCargoTriggered(true);
			}

			// Counted per collider, since cargo with several colliders enters once per collider;
			// only the first entry and the last exit act.
			_count++;
		}
	}
	private void OnTriggerExit(Collider other) {

		CargoBase cargo = other.GetComponentInParent<CargoBase>();
		if (cargo != null) {
			_count--;
			if (_count == 0) {
				CargoCenter.StopParking(cargo);
				current = null;

				cargo.CargoCenter = null;
				CGM.OnCargoTriggered(false);
			}
		}
	}

	public void Reset() {
		// Zeroes the count without stopping parking or clearing current.
		_count = 0;
	}

	private void Start() {
	}

	#endregion

}
