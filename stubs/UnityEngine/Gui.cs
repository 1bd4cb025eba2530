// Stand-in for UnityEngine (Unity 4.x): immediate-mode GUI. Plain: nothing is drawn; controls return the value
// they were given, and Event.current is whatever the host set (null by default).
namespace UnityEngine
{
	public enum EventType { MouseDown = 0, MouseUp = 1 }

	public enum FocusType { Passive = 2 }

	public class Event
	{
		public static Event current { get; set; }
		public EventType type { get; set; }
		public Vector2 mousePosition { get; set; }
		public EventType GetTypeForControl(int controlID) => type;
	}

	public static class GUI
	{
		public static void Label(Rect position, string text) { }
		public static void Box(Rect position, string text) { }
		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) => selected;
	}

	public static class GUIUtility
	{
		static int lastID;
		public static int hotControl { get; set; }
		public static int GetControlID(int hint, FocusType focus) => ++lastID;
	}
}
