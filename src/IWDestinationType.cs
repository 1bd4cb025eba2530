// IWDestination3 marks cargo centres and IWDestination4 fuel stations.
public enum IWDestinationType
{
	IWDestination1,
	IWDestination2,
	IWDestination3,
	IWDestination4
}
