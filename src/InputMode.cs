// Indexes CTSGameManager.PlayerInput and the option toggles, in this order.
public enum InputMode
{
	eTilt,
	eButtons,
	eWheel
}
