using System;

/// <summary>
/// Cell sides of the tile world, as bits so that a set of exits is one value. The grid X axis runs
/// west, so x+1 is West.
/// </summary>
[Flags]
public enum IWDirection
{
	IWNorth = 1,
	IWSouth = 2,
	IWWest = 4,
	IWEast = 8
}
