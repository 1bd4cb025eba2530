// Small builders the scenes use to make objects the way Unity's scene files would hold them.
using UnityEngine;

namespace Player
{
	public static class Make
	{
		public static GameObject Object(string name, Transform parent)
		{
			GameObject go = new GameObject(name);
			if (parent != null) go.transform.parent = parent;
			return go;
		}

		public static T Add<T>(string name, Transform parent) where T : Component
		{
			return Object(name, parent).AddComponent<T>();
		}

		public static UILabel Label(string name, Transform parent, string text)
		{
			UILabel l = Add<UILabel>(name, parent);
			l.text = text;
			return l;
		}

		public static SSNotification Notification(Transform parent)
		{
			UILabel l = Label("Notification", parent, string.Empty);
			l.transform.localPosition = new Vector3(0f, 300f, 0f);
			l.gameObject.AddComponent<TweenPosition>().enabled = false;
			return l.gameObject.AddComponent<SSNotification>();
		}

		public static UIButton Button(string name, Transform parent, EventDelegate.Callback onClick)
		{
			UIButton b = Add<UIButton>(name, parent);
			b.gameObject.AddComponent<BoxCollider>();
			if (onClick != null) b.onClick.Add(new EventDelegate(onClick));
			return b;
		}
	}
}
