// Menu camera paths played by Sheet_913_manager.
public enum Sheet
{
	None,
	Welcome,
	Garage,
	Company,
	Shop,
	Option,
	Wheel,
	Accessory
}
