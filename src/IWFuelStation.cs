/*
 * Tells the game manager when vehicles enter or leave the station trigger. It counts overlapping
 * vehicle colliders so that it reports true on the first entry and false only after the last exit.
 */
using UnityEngine;

public class IWFuelStation : IWAsset 
{
	int _counter;
	
	void OnTriggerEnter(Collider other)
	{
		if (other.attachedRigidbody.GetComponent<VehicleInputManager>() != null)
		{
			if (_counter == 0)
			{
				(GameManager.Instance() as CTSGameManager).OnFuelStation(true);
			}
			// For example, two vehicle colliders enter, so the call is made once and the count
			// reaches 2; when one leaves, the count drops to 1 and no call is made.
			_counter++;
		}
	}
	
	void OnTriggerExit(Collider other)
	{
		if (other.attachedRigidbody.GetComponent<VehicleInputManager>() != null)
		{
			_counter--;
			if (_counter == 0)
			{
				(GameManager.Instance() as CTSGameManager).OnFuelStation(false);
			}
		}
	}

	void OnDisable()
	{
		// Clears the count so that a re-enabled station starts with no vehicles inside.
		_counter = 0;
	}
}
