// Stand-in for UnityEngine (Unity 4.x): PlayerPrefs, kept in a JSON file whose path the host sets (in memory when unset).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, int> _ints = new Dictionary<string, int>();
		static Dictionary<string, float> _floats = new Dictionary<string, float>();
		static Dictionary<string, string> _strings = new Dictionary<string, string>();
		static string _path;

		sealed class Store
		{
			public Dictionary<string, int> ints { get; set; }
			public Dictionary<string, float> floats { get; set; }
			public Dictionary<string, string> strings { get; set; }
		}

		/// <summary>
		/// Setting the path replaces all three tables with the file's contents, or with empty
		/// tables when the path is null or the file is missing, so any values set earlier and not
		/// yet saved are dropped.
		/// </summary>
		public static string FilePath
		{
			get { return _path; }
			set
			{
				_path = value;
				Store s = _path != null && File.Exists(_path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(_path)) : new Store();
				_ints = s.ints ?? new Dictionary<string, int>();
				_floats = s.floats ?? new Dictionary<string, float>();
				_strings = s.strings ?? new Dictionary<string, string>();
			}
		}

		public static void SetInt(string key, int value) { Remove(key); _ints[key] = value; }
		public static void SetFloat(string key, float value) { Remove(key); _floats[key] = value; }
		public static void SetString(string key, string value) { Remove(key); _strings[key] = value; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { int v; return _ints.TryGetValue(key, out v) ? v : defaultValue; }
		public static float GetFloat(string key, float defaultValue) { float v; return _floats.TryGetValue(key, out v) ? v : defaultValue; }
		public static string GetString(string key) { return GetString(key, string.Empty); }
		public static string GetString(string key, string defaultValue) { string v; return _strings.TryGetValue(key, out v) ? v : defaultValue; }
		public static bool HasKey(string key) { return _ints.ContainsKey(key) || _floats.ContainsKey(key) || _strings.ContainsKey(key); }

		static void Remove(string key)
		{
			_ints.Remove(key);
			_floats.Remove(key);
			_strings.Remove(key);
		}

		public static void Save()
		{
			if (_path == null) return;
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
			File.WriteAllText(_path, JsonSerializer.Serialize(new Store { ints = _ints, floats = _floats, strings = _strings }));
		}
	}
}
