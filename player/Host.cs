// The host's part of Unity's player: settings from the environment, the scenes, the frame loop and the typed
// commands of a player (README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Player
{
	public static class Host
	{
		/// <summary>
		/// Copied into APIManager.Offset when the menu scene is built.
		/// </summary>
		public static string ApiOffset;

		public static void Configure()
		{
			// When PREFS_DIR or DATA_DIR is unset, files go under truck-player in the user's local
			// application data folder: prefs.json, and a data folder.
			string home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "truck-player");
			CTSGlobals.API_URL = Setting("API_URL", string.Empty);
			ApiOffset = Setting("API_OFFSET", string.Empty);
			PlayerPrefs.FilePath = Path.Combine(Setting("PREFS_DIR", home), "prefs.json");
			Application.persistentDataPath = Setting("DATA_DIR", Path.Combine(home, "data"));
			Input.SetJoysticks(Setting("JOYSTICK", string.Empty));
			// Only the exact value "1" turns on the frame counter; any other value leaves it off.
			CTSGlobals.ShowFPS = Setting("SHOW_FPS", string.Empty) == "1";
		}

		static string Setting(string name, string fallback)
		{
			string v = Environment.GetEnvironmentVariable(name);
			// An empty variable counts as unset and yields the fallback.
			return string.IsNullOrEmpty(v) ? fallback : v;
		}

		public static void Start()
		{
			Scenes.Register();
			Engine.Boot("Intro");
		}

		public static void Stop()
		{
			Engine.ApplicationQuit();
		}

		public static string Execute(string line)
		{
			// At most three words: command, first argument, and the rest of the line kept whole.
			// "touch Stick 10 -5" gives ["touch", "Stick", "10 -5"], and "click Start Game" gives
			// ["click", "Start", "Game"], which Click joins back together.
			string[] w = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) return null;
			try
			{
				// A missing w[1] or w[2] throws IndexOutOfRangeException, which the catch below
				// turns into a message.
				switch (w[0])
				{
					case "wait": Engine.Run(Number(w[1])); return null;
					case "show": return Show();
					case "quit": Engine.Quit = true; return null;
					case "key": return Key(w[1]);
					case "axis": Input.SetAxis(w[1], Number(w[2])); return Frame();
					// Only x comes from the argument; z stays at -1.
					case "tilt": Input.acceleration = new Vector3(Number(w[1]), 0f, -1f); return Frame();
					case "click": return Click(w.Length > 2 ? w[1] + " " + w[2] : w[1]);
					case "press": return Press(w[1], true);
					case "release": return Press(w[1], false);
					case "touch": return Touch(w[1], w[2].Split(' '));
					case "set": return Set(w[1], w.Length > 2 ? w[2] : string.Empty);
					case "trigger": case "untrigger": return Contacts.Trigger(w[0] == "trigger" ? "OnTriggerEnter" : "OnTriggerExit", w[1], w[2]);
					case "collide": return Contacts.Collide(w[1], w[2]);
				}
				return "Unknown command: " + w[0];
			}
			catch (IndexOutOfRangeException)
			{
				return "Missing argument: " + line;
			}
		}

		/// <summary>
		/// Invariant culture always reads a dot as the decimal separator, so "0.5" parses the same
		/// on any machine.
		/// </summary>
		static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		static string Frame()
		{
			Engine.Frame();
			return null;
		}

		static string Key(string name)
		{
			// The key is down for one frame, then up for the next.
			Input.SetKey(name, true);
			Engine.Frame();
			Input.SetKey(name, false);
			return Frame();
		}

		/// <summary>
		/// Returns the first object with that name that has no UIWidget or whose widget shows
		/// (finalAlpha &gt; 0). If every match is transparent, it returns the first one found; if
		/// there is no match, it returns null.
		/// </summary>
		public static GameObject Find(string name)
		{
			GameObject best = null;
			foreach (Transform t in Object.FindObjectsOfType(typeof(Transform)))
			{
				if (t.name != name) continue;
				UIWidget w = t.GetComponent<UIWidget>();
				if (w == null || w.finalAlpha > 0f) return t.gameObject;
				if (best == null) best = t.gameObject;
			}
			return best;
		}

		static string Click(string name)
		{
			GameObject go = Find(name);
			// If the named object is missing or has no collider, the label text is tried; ?? keeps
			// the named object when no label matches.
			if (go == null || go.GetComponent<Collider>() == null) go = Labelled(name) ?? go;
			if (go == null) return "Nothing to click: " + name;
			Collider col = go.GetComponent<Collider>();
			if (col != null && !col.enabled) return "Not clickable: " + name;
			// Press, release and click in that order, as a tap delivers them.
			UICamera.Notify(go, "OnPress", true);
			UICamera.Notify(go, "OnPress", false);
			UICamera.Notify(go, "OnClick", null);
			return Frame();
		}

		// What a player clicks by what it reads: the nearest object with a collider above a visible label showing text.
		static GameObject Labelled(string text)
		{
			// Walks up from each matching label, starting at the label itself, and returns the
			// first object with a collider.
			foreach (UILabel l in Object.FindObjectsOfType(typeof(UILabel)))
				if (l.enabled && l.finalAlpha > 0f && l.text == text)
					for (Transform t = l.transform; t != null; t = t.parent)
						if (t.GetComponent<Collider>() != null) return t.gameObject;
			return null;
		}

		static string Press(string name, bool pressed)
		{
			GameObject go = Find(name);
			if (go == null) return "Nothing to press: " + name;
			UICamera.Notify(go, "OnPress", pressed);
			return Frame();
		}

		// A finger on a control at X Y of the control's own units from its centre: the first touch presses it there, the next
		// ones drag it there, `release` lifts it.
		static string Touch(string name, string[] at)
		{
			GameObject go = Find(name);
			if (go == null) return "Nothing to touch: " + name;
			RaycastHit hit = UICamera.lastHit;
			Vector3 from = hit.point;
			// The offsets are local to the control and converted to world space before being
			// stored as the last hit.
			hit.point = go.transform.TransformPoint(new Vector3(Number(at[0]), Number(at[1]), 0f));
			UICamera.lastHit = hit;
			// The drag delta is the world x/y change from the previous lastHit point to the new
			// one.
			if (UICamera.IsPressed(go)) UICamera.Notify(go, "OnDrag", new Vector2(hit.point.x - from.x, hit.point.y - from.y));
			else UICamera.Notify(go, "OnPress", true);
			return Frame();
		}

		static string Set(string name, string value)
		{
			GameObject go = Find(name);
			if (go == null) return "Nothing to set: " + name;
			UIToggle toggle = go.GetComponent<UIToggle>();
			UIProgressBar bar = go.GetComponent<UIProgressBar>();
			UIInput input = go.GetComponent<UIInput>();
			// Checked in order toggle, bar, input; a toggle needs "true" or "false" (case ignored)
			// for bool.Parse.
			if (toggle != null) toggle.value = bool.Parse(value);
			else if (bar != null) bar.value = Number(value);
			else if (input != null) input.value = value;
			else return "Not a toggle, slider or input: " + name;
			return Frame();
		}

		public static List<string> Screen()
		{
			List<string> lines = new List<string>();
			foreach (UILabel l in Object.FindObjectsOfType(typeof(UILabel)))
				if (l.enabled && l.finalAlpha > 0f && !string.IsNullOrEmpty(l.text)) lines.Add(l.text);
			return lines;
		}

		static string Show()
		{
			StringBuilder sb = new StringBuilder();
			foreach (string s in Screen()) sb.AppendLine(s);
			// TrimEnd removes the newline after the last line.
			return sb.ToString().TrimEnd();
		}
	}
}
