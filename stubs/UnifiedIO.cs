// Stand-in for the UnifiedIO cross-platform file plugin. Real: hands each call on to System.IO.
namespace UnifiedIO
{
	public static class File
	{
		public static byte[] ReadBytes(string path) { return System.IO.File.ReadAllBytes(path); }
		public static void WriteBytes(string path, byte[] data) { System.IO.File.WriteAllBytes(path, data); }
		public static void Delete(string path) { System.IO.File.Delete(path); }
	}

	public static class Directory
	{
		public static string[] EnumerateFiles(string path) { return System.IO.Directory.GetFiles(path); }
	}
}
