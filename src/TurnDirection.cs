/// <summary>
/// Three turn directions; None is first, so it is the enum's default value.
/// </summary>
public enum TurnDirection
{
	None,
	Left,
	Right
}
