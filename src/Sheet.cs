// Menu camera paths played by SheetPathManager.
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
