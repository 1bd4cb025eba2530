/*
 * Marks a destination by linking a traffic waypoint and an asset with a destination type and the
 * direction it is reached from.
 */
using System;
using UnityEngine;

public class IWDestination : MonoBehaviour
{
	public TrafficWaypoint Waypoint;
	public IWAsset Asset;

	public IWDestinationType Type = IWDestinationType.IWDestination1;
	
	[HideInInspector]
	[SerializeField]
	private IWDirection _accessFrom;

	public IWDirection AccessFrom
	{
		get { return _accessFrom; }
		set { _accessFrom = value; }
	}
}
