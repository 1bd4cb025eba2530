// Accessory slot: the index into VehicleProperties.Accessories.
public enum AccessoryType
{
	eSlot0,
	eSlot1,
	eSlot2,
	eSlot3,
	eSlot4
}
