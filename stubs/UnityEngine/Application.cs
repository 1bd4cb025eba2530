// Stand-in for UnityEngine (Unity 4.x): Application (scene loading by registered name, Quit, data path) and
// AsyncOperation.
using System;
using System.IO;

namespace UnityEngine
{
	public enum ThreadPriority { Low, BelowNormal, Normal, High }

	public static class Application
	{
		static string _persistentDataPath;

		public static bool isPlaying { get { return true; } }
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; }
		public static ThreadPriority backgroundLoadingPriority { get; set; }

		public static string persistentDataPath
		{
			get
			{
				// Unity uses a fixed per-platform folder and offers no setter. This stub uses a
				// folder under the system temp path and creates it on each read if it is missing.
				if (_persistentDataPath == null) _persistentDataPath = Path.Combine(Path.GetTempPath(), "game-data");
				Directory.CreateDirectory(_persistentDataPath);
				return _persistentDataPath;
			}
			set { _persistentDataPath = value; }
		}

		public static void LoadLevel(string name) { Engine.LoadScene(name, false, false); }
		public static AsyncOperation LoadLevelAsync(string levelName) { return Engine.LoadScene(levelName, false, true); }
		public static AsyncOperation LoadLevelAdditiveAsync(string levelName) { return Engine.LoadScene(levelName, true, true); }

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			Engine.Quit = true;
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		internal readonly string _scene;
		internal readonly bool _additive;
		internal float _progress;
		bool _done;

		internal AsyncOperation(string scene, bool additive)
		{
			_scene = scene;
			_additive = additive;
		}

		public float progress { get { return _done ? 1f : _progress; } }
		public bool isDone { get { return _done; } }

		internal void Step()
		{
			if (_progress < 0.9f)
			{
				_progress = Math.Min(0.9f, _progress + 0.3f);
				return;
			}
			_done = true;
			Engine.Switch(this);
		}
	}
}
