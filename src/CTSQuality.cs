// eLow selects quality level 0, a short far clip and 720p on large screens.
public enum CTSQuality
{
	eHigh,
	eLow
}
