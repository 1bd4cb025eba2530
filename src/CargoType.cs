using System;

// Cargo categories as bits, so that a cargo centre keeps a set of them in one value. Jobs use 64.
[Flags]
public enum CargoType
{
	eNone = 0,
	eCargo1 = 1,
	eCargo2 = 2,
	eCargo4 = 4,
	eCargo8 = 8,
	eCargo16 = 16,
	eCargo32 = 32,
	eCargo64 = 64
}
