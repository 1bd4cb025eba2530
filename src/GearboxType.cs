// 0..2 index the gearbox toggles and are the mode VehicleInputManager.Initialize takes; eNone is unset.
public enum GearboxType
{
	eNone = -1,
	eAutomatic = 0,
	eSemiAutomatic = 1,
	eClutch = 2
}
