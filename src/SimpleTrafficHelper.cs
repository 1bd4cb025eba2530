/*
 * Relays renderer visibility callbacks to the SimpleTraffic on this object or a parent; visibility
 * gates its wheel spin.
 */
using UnityEngine;

public class SimpleTrafficHelper : MonoBehaviour {

	SimpleTraffic _traffic = null;

	// Use this for initialization
	void Awake () 
	{
		_traffic = GetComponentInParent<SimpleTraffic>();
	}
	
	void OnBecameInvisible()
	{
		_traffic.SetVisible(false);
	}
	
	void OnBecameVisible()
	{
		_traffic.SetVisible(true);
	}
}
