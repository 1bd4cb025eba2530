// Stand-in for UnityEngine (Unity 4.x): GameObject with components, active state, tag, layer, Find and
// SendMessage. Awake/OnEnable/OnDisable follow the active state as in Unity (see Engine).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true;
		internal bool _dontDestroy;
		internal bool _asset;
		Transform _transform;

		/// <summary>
		/// Any string can be set as a tag here, unlike Unity, which throws when the tag is not
		/// defined.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject(string name, params Type[] components)
		{
			_name = name;
			_transform = new Transform();
			Attach(_transform);
			Engine.Register(this);
			foreach (Type t in components) AddComponent(t);
		}

		internal GameObject(string name, bool bare)
		{
			_name = name;
		}

		internal void SetTransform(Transform t) { _transform = t; }

		internal void Attach(Component c)
		{
			c._gameObject = this;
			if (c is Transform) _transform = (Transform)c;
			_components.Add(c);
			Engine.Track(c);
		}

		public Transform transform { get { return _transform; } }
		public bool activeSelf { get { return _activeSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = _transform; t != null; t = t.parent)
					if (!t.gameObject._activeSelf) return false;
				return true;
			}
		}

		internal bool IsAsset { get { return _transform.root.gameObject._asset; } }
		internal bool IsLive { get { return !_destroyed && !IsAsset && activeInHierarchy; } }

		public void SetActive(bool value)
		{
			if (_activeSelf == value) return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			if (was != activeInHierarchy) Engine.ActiveChanged(this, value);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			Engine.Added(c);
			return c;
		}

		public Component AddComponent(string className)
		{
			Type t = Engine.FindType(className);
			return t == null ? null : AddComponent(t);
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in _components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in _components)
				if (c.GetType().Name == type) return c;
			return null;
		}

		public T GetComponentInChildren<T>()
		{
			T[] all = GetComponentsInChildren<T>(false);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			Collect(typeof(T), includeInactive, list);
			return list.ToArray();
		}

		internal void Collect<T>(Type type, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in _components)
				if (type.IsInstanceOfType(c)) list.Add((T)(object)c);
			for (int i = 0; i < _transform.childCount; i++)
				_transform.GetChild(i).gameObject.Collect(type, includeInactive, list);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = _transform; t != null; t = t.parent)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				Component c = t.gameObject.GetComponent(typeof(T));
				if (c != null) return (T)(object)c;
			}
			return default(T);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in _components.ToArray())
			{
				if (c is Behaviour && !((Behaviour)c).enabled) continue;
				MethodInfo m = Messages.Find(c.GetType(), methodName, value);
				if (m == null) continue;
				received = true;
				Messages.Call(c, m, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			string[] path = name.Trim('/').Split('/');
			foreach (GameObject go in Engine.Roots())
			{
				if (!go.activeSelf) continue;
				GameObject found = go.FindPath(path, 0, path.Length == 1);
				if (found != null) return found;
			}
			return null;
		}

		GameObject FindPath(string[] path, int i, bool anyDepth)
		{
			if (!_activeSelf) return null;
			if (_name == path[i])
			{
				if (i == path.Length - 1) return this;
				for (int c = 0; c < _transform.childCount; c++)
				{
					GameObject f = _transform.GetChild(c).gameObject.FindPath(path, i + 1, false);
					if (f != null) return f;
				}
			}
			if (anyDepth)
			{
				for (int c = 0; c < _transform.childCount; c++)
				{
					GameObject f = _transform.GetChild(c).gameObject.FindPath(path, i, true);
					if (f != null) return f;
				}
			}
			return null;
		}

		/// <summary>
		/// A tag that no live object carries gives null here even when the tag is undefined, unlike
		/// Unity, which throws for an undefined tag.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (Component c in Engine.LiveComponents(typeof(Transform)))
				if (c.gameObject.tag == tag) return c.gameObject;
			return null;
		}

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
	}
}
