// Starts the player as a fresh process would (the game's statics back to their first values, new PlayerPrefs and
// data folders unless a restart keeps them) and drives it with the player's own commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// A test's handle on one run of the game; a restart keeps the same folder, so saved prefs and
	/// data carry over to the next run.
	/// </summary>
	public class Play : IDisposable
	{
		/// <summary>
		/// Taken once, the first time Play is used; it excludes constants, readonly fields and open
		/// generic types, whose statics cannot be read.
		/// </summary>
		static readonly Dictionary<FieldInfo, object> _statics = Snapshot();
		readonly StringWriter _log = new StringWriter();
		readonly TextWriter _out = Console.Out;
		public readonly string Folder;

		public Play() : this(Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"))) { }

		public Play(string folder)
		{
			Folder = folder;
			// The game's console output is captured for Log until Dispose puts the original writer
			// back.
			Console.SetOut(_log);
			Engine.Reset();
			foreach (KeyValuePair<FieldInfo, object> s in _statics)
				s.Key.SetValue(null, s.Value is Array ? ((Array)s.Value).Clone() : s.Value);
			// The prefs and data folders are set through the environment before Host.Configure
			// runs.
			Environment.SetEnvironmentVariable("PREFS_DIR", folder);
			Environment.SetEnvironmentVariable("DATA_DIR", Path.Combine(folder, "data"));
			Host.Configure();
			Host.Start();
		}

		static Dictionary<FieldInfo, object> Snapshot()
		{
			Dictionary<FieldInfo, object> d = new Dictionary<FieldInfo, object>();
			foreach (Type t in typeof(LocalPlayer).Assembly.GetTypes())
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsLiteral && !f.IsInitOnly && !t.IsGenericTypeDefinition)
						d[f] = f.GetValue(null) is Array ? ((Array)f.GetValue(null)).Clone() : f.GetValue(null);
			return d;
		}

		public string Do(params string[] commands)
		{
			// Each command's result is followed by "\n", so a lone accepted command returns just
			// "\n".
			string all = string.Empty;
			foreach (string c in commands)
				all += Host.Execute(c) + "\n";
			return all;
		}

		public List<string> Screen { get { return Host.Screen(); } }
		public string Log { get { return _log.ToString(); } }

		public Play Restart()
		{
			Dispose();
			return new Play(Folder);
		}

		public void Dispose()
		{
			Host.Stop();
			Console.SetOut(_out);
		}
	}
}
