using System;

/// <summary>
/// Trailer models as bits, so that a cargo centre keeps a set of them in one value. Jobs carry the
/// value as an int: 2, 4, 8 and 16 name one model, 9 is eTrailer1 | eTrailer8.
/// </summary>
[Flags]
public enum TrailerType
{
	eNone = 0,
	eTrailer1 = 1,
	eTrailer2 = 2,
	eTrailer4 = 4,
	eTrailer8 = 8,
	eTrailer16 = 16
}
