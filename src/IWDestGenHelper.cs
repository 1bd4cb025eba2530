/*
 * An Inspector-only holder that pairs an asset with a destination type and a percentage.
 */
using UnityEngine;

public class IWDestGenHelper : MonoBehaviour 
{
	public IWAsset Asset;
	public IWDestinationType DestType;
	public int Percentage;
}
