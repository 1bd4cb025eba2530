// Stand-in for UnityEngine (Unity 4.x): Resources.Load from a folder (text files as TextAsset) and TextAsset.
using System.IO;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly string _text;

		public TextAsset(string text) { _text = text; }
		public string text { get { return _text; } }
	}

	public static class Resources
	{
		public static string Folder = Path.Combine(System.AppContext.BaseDirectory, "Resources");

		public static Object Load(string path)
		{
			foreach (string ext in new[] { ".json", ".txt", ".bytes", ".xml" })
			{
				string file = Path.Combine(Folder, path + ext);
				if (File.Exists(file)) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
			}
			return null;
		}
	}
}
