/*
 * Pedestrian crossing trigger holding waypoints to notify and to check, plus a link to the
 * opposite side; its trigger handlers do nothing.
 */
using UnityEngine;

public class PedestrianCrossing : MonoBehaviour {

    public TrafficWaypoint[] NotifyWaypoints;
    public TrafficWaypoint[] CheckWaypoints;
    public PedestrianCrossing OtherSide;

    void OnTriggerEnter(Collider col) {
        
    
    }

    void OnTriggerExit(Collider col) {
        
    
    }

    void OnTriggerStay(Collider col) {
        
    }

	// Use this for initialization
	void Start () {
	
	}
}
