// Groups world asset prefabs for IWManager.GetRandomCellAsset.
public enum IWAssetType
{
	IWGeneric,
	IWCargoCenter,
	IWFuelStation,
	IWStreetLight,
	IWVehicle,
	IWText,
	IWEffect,
	IWCustomStop,
	IWXmasTree
}
