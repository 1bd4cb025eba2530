/*
 * Static settings and flags shared across the game, with a low-memory test and a version string.
 */
using UnityEngine;

public class CTSGlobals {

	private static string __VERSION = "v1.0";
	public static bool Beta = false;

	public static string API_URL = string.Empty;

	// flags
	public static bool GooglePlay = true;
	public static bool ShowFPS = false;
	public static bool BillerReady = false;

	// Level loaded next (due to showing loadscreen)
	public static string NextLevelName = "Menu";

	// Force 512MB
	public static bool Force512MB = false;

	public static bool IsLowMemory() {
		// Forced, or reported memory of 1 to 512 MB; a reported 0 is not treated as low.
		return Force512MB || (SystemInfo.systemMemorySize > 0 && !(SystemInfo.systemMemorySize > 512));
	}

	// Version
	public static string VERSION {
		get { return __VERSION + (Beta == true ? "Beta" : string.Empty); }
	}
}
