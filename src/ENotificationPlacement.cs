/// <summary>
/// Names two placements, top and bottom, with TOP as 0.
/// </summary>
public enum ENotificationPlacement
{
	TOP,
	BOTTOM
}
