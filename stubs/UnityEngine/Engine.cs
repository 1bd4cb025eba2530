// Stand-in for the Unity player's runtime: the frame loop, script messages found by name, coroutines, Invoke,
// deferred Destroy and scenes registered by name. The host (player/, tests) drives it; the scripts never call it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		/// <summary>
		/// Every frame advances time by this fixed step, so thirty frames make one second, while in
		/// a Unity player the frame time varies from frame to frame.
		/// </summary>
		public const float FrameTime = 1f / 30f;

		static readonly List<GameObject> _objects = new List<GameObject>();
		static readonly List<Component> _components = new List<Component>();
		static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		static readonly List<Invocation> _invokes = new List<Invocation>();
		static readonly List<KeyValuePair<Object, float>> _doomed = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);
		static readonly List<string> _sceneOrder = new List<string>();
		static readonly List<AsyncOperation> _loads = new List<AsyncOperation>();
		static List<GameObject> _building;

		public static bool Quit;
		public static string LoadedLevelName = string.Empty;

		sealed class Invocation
		{
			public MonoBehaviour target;
			public string method;
			public float at;
		}

		public static void RegisterScene(string name, Action build)
		{
			if (!_scenes.ContainsKey(name)) _sceneOrder.Add(name);
			_scenes[name] = build;
		}

		public static void Boot(string name)
		{
			AsyncOperation op = LoadScene(name, false, false);
			if (_loads.Contains(op)) op.Step();
		}

		public static GameObject MakePrefab(GameObject go)
		{
			go.transform.parent = null;
			go._asset = true;
			_objects.Remove(go);
			return go;
		}

		public static void Reset()
		{
			foreach (GameObject go in _objects.ToArray()) Kill(go);
			_objects.Clear();
			_components.Clear();
			_coroutines.Clear();
			_invokes.Clear();
			_doomed.Clear();
			_loads.Clear();
			Quit = false;
			LoadedLevelName = string.Empty;
			Time.Reset();
			Input.Reset();
		}

		public static void Run(float seconds)
		{
			int frames = Mathf.RoundToInt(seconds / FrameTime);
			for (int i = 0; i < frames && !Quit; i++) Frame();
		}

		public static void Frame()
		{
			Time.BeginFrame(FrameTime);
			while (Time._fixedTime + Time.fixedDeltaTime <= Time._time)
			{
				Time.BeginFixed();
				Send("FixedUpdate", true);
				Time.EndFixed();
			}
			Send("Update", true);
			RunInvokes();
			Resume(false);
			Send("LateUpdate", true);
			Camera.RenderAll();
			Resume(true);
			// Objects whose Destroy time has come are removed only after cameras render and
			// end-of-frame coroutines run, unlike Unity, which finishes destruction after the
			// Update loop and before rendering.
			for (int i = _doomed.Count - 1; i >= 0; i--)
			{
				if (_doomed[i].Value > Time._time) continue;
				Object o = _doomed[i].Key;
				_doomed.RemoveAt(i);
				DestroyNow(o);
			}
			Input.EndFrame();
			foreach (AsyncOperation op in _loads.ToArray()) op.Step();
		}

		public static void ApplicationQuit()
		{
			Send("OnApplicationQuit", false);
			PlayerPrefs.Save();
		}

		internal static IEnumerable<GameObject> Roots()
		{
			foreach (GameObject go in _objects.ToArray())
				if (!go._destroyed && go.transform.parent == null && !go._asset) yield return go;
		}

		internal static IEnumerable<Component> LiveComponents(Type type)
		{
			foreach (Component c in _components.ToArray())
				if (type.IsInstanceOfType(c) && c._awoken && c._gameObject.IsLive) yield return c;
		}

		internal static void Register(GameObject go)
		{
			_objects.Add(go);
			if (_building != null) _building.Add(go);
		}

		internal static void Track(Component c) { _components.Add(c); }

		internal static void Added(Component c)
		{
			if (_building == null && c._gameObject.IsLive) Wake(c);
		}

		internal static void ActiveChanged(GameObject go, bool active)
		{
			if (_building != null && active) return;
			foreach (Component c in go.GetComponentsInChildren<Component>(true))
			{
				if (active && c._gameObject.IsLive) Wake(c);
				else if (!active && !c._gameObject.activeInHierarchy) Sleep(c);
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (!b._awoken || !b._gameObject.IsLive) return;
			if (b._enabled) Wake(b);
			else Sleep(b);
		}

		static void Wake(Component c)
		{
			if (!c._awoken)
			{
				c._awoken = true;
				Call(c, "Awake");
				if (c._destroyed || !c._gameObject.IsLive) return;
			}
			Behaviour b = c as Behaviour;
			if (b != null && b._enabled && !b._enabledLive)
			{
				b._enabledLive = true;
				Call(c, "OnEnable");
			}
		}

		static void Sleep(Component c)
		{
			if (c._enabledLive)
			{
				c._enabledLive = false;
				Call(c, "OnDisable");
			}
			if (c is MonoBehaviour && !c._gameObject.activeInHierarchy) StopCoroutines((MonoBehaviour)c);
		}

		static bool Runs(Component c)
		{
			if (c._destroyed || !c._awoken || !c._gameObject.IsLive) return false;
			Behaviour b = c as Behaviour;
			return b == null || b._enabled;
		}

		static void Send(string message, bool start, object arg = null)
		{
			foreach (Component c in _components.ToArray())
			{
				if (!Runs(c)) continue;
				if (start && !c._started)
				{
					c._started = true;
					Call(c, "Start");
					if (!Runs(c)) continue;
				}
				Call(c, message, arg);
			}
		}

		internal static void Call(Component c, string message, object arg = null)
		{
			MethodInfo m = Messages.Find(c.GetType(), message, arg);
			if (m == null) return;
			object result = Messages.Call(c, m, arg);
			if (result is IEnumerator && c is MonoBehaviour) StartCoroutine((MonoBehaviour)c, (IEnumerator)result);
		}

		internal static Type FindType(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(name) ?? a.GetType("UnityEngine." + name);
				if (t != null) return t;
			}
			return null;
		}

		// Coroutines and Invoke

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine { _owner = owner };
			if (!owner._gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				co._done = true;
				return co;
			}
			co._stack.Push(routine);
			Step(co);
			if (!co._done) _coroutines.Add(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in _coroutines)
				if (co._owner == (object)owner) co._done = true;
		}

		static void Step(Coroutine co)
		{
			while (co._stack.Count > 0)
			{
				IEnumerator top = co._stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					co._done = true;
					return;
				}
				if (!more)
				{
					co._stack.Pop();
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator)
				{
					co._stack.Push((IEnumerator)y);
					continue;
				}
				co._wait = y;
				if (y is WaitForSeconds) co._resumeAt = Time._time + ((WaitForSeconds)y)._seconds;
				return;
			}
			co._done = true;
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			object w = co._wait;
			if (w is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (w is WaitForSeconds) return Time._time >= co._resumeAt;
			if (w is Coroutine) return ((Coroutine)w)._done;
			if (w is WWW) return ((WWW)w).Wait();
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			return true;
		}

		static void Resume(bool endOfFrame)
		{
			foreach (Coroutine co in _coroutines.ToArray())
			{
				if (co._done || co._owner._destroyed || !co._owner._gameObject.activeInHierarchy) co._done = true;
				else if (Ready(co, endOfFrame)) Step(co);
			}
			_coroutines.RemoveAll(delegate(Coroutine co) { return co._done; });
		}

		internal static void Invoke(MonoBehaviour target, string method, float time)
		{
			_invokes.Add(new Invocation { target = target, method = method, at = Time._time + time });
		}

		static void RunInvokes()
		{
			foreach (Invocation inv in _invokes.ToArray())
			{
				if (inv.at > Time._time) continue;
				_invokes.Remove(inv);
				if (Runs(inv.target)) Call(inv.target, inv.method);
			}
		}

		// Destroy

		internal static void DestroyLater(Object o, float t)
		{
			_doomed.Add(new KeyValuePair<Object, float>(o, Time._time + t));
		}

		internal static void DestroyNow(Object o)
		{
			if (o._destroyed) return;
			GameObject go = o as GameObject;
			if (go != null)
			{
				Kill(go);
				if (go.transform.parent != null) go.transform.parent._children.Remove(go.transform);
				return;
			}
			Component c = o as Component;
			// Destroying a Transform only flags it destroyed in this stub and leaves it on its
			// object, unlike Unity, which refuses to destroy a Transform and logs an error.
			if (c == null || c is Transform)
			{
				o._destroyed = true;
				return;
			}
			TearDown(c, true);
			c._gameObject._components.Remove(c);
		}

		static void Kill(GameObject go)
		{
			foreach (Transform child in go.transform) Kill(child.gameObject);
			foreach (Component c in go._components.ToArray())
				if (!c._destroyed) TearDown(c, go.IsLive);
			go._destroyed = true;
			_objects.Remove(go);
			_invokes.RemoveAll(delegate(Invocation i) { return i.target._gameObject == (object)go; });
		}

		static void TearDown(Component c, bool sleep)
		{
			if (sleep) Sleep(c);
			if (c._awoken) Call(c, "OnDestroy");
			c._destroyed = true;
			_components.Remove(c);
		}

		// Scenes

		internal static AsyncOperation LoadScene(string name, bool additive, bool async)
		{
			AsyncOperation op = new AsyncOperation(name, additive);
			if (!_scenes.ContainsKey(name))
			{
				Debug.LogError("Level '" + name + "' couldn't be loaded because it is not registered.");
				return op;
			}
			if (!async) op._progress = 0.9f;
			_loads.Add(op);
			return op;
		}

		internal static void Switch(AsyncOperation op)
		{
			_loads.Remove(op);
			string scene = _sceneOrder.Find(delegate(string s) { return string.Equals(s, op._scene, StringComparison.OrdinalIgnoreCase); });
			if (!op._additive)
			{
				foreach (GameObject go in Roots())
					if (!go._dontDestroy) Kill(go);
				_coroutines.RemoveAll(delegate(Coroutine co) { return co._owner._destroyed; });
				LoadedLevelName = scene;
				Time._levelLoad = Time._time;
			}
			Build(_scenes[scene]);
			Send("OnLevelWasLoaded", false, _sceneOrder.IndexOf(scene));
		}

		public static void Build(Action build)
		{
			List<GameObject> outer = _building;
			List<GameObject> built = new List<GameObject>();
			_building = built;
			try
			{
				build();
			}
			finally
			{
				_building = outer;
			}
			if (outer != null)
			{
				outer.AddRange(built);
				return;
			}
			foreach (GameObject go in built)
				foreach (Component c in go._components.ToArray())
					if (go.IsLive) Wake(c);
		}
	}

	internal static class Messages
	{
		static readonly Dictionary<(Type, string, Type), MethodInfo> _cache = new Dictionary<(Type, string, Type), MethodInfo>();

		internal static MethodInfo Find(Type type, string name, object arg)
		{
			(Type, string, Type) key = (type, name, arg == null ? null : arg.GetType());
			MethodInfo found;
			if (_cache.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0 && (found == null || arg == null)) found = m;
					else if (ps.Length == 1 && arg != null && ps[0].ParameterType.IsInstanceOfType(arg)) { found = m; break; }
				}
			}
			_cache[key] = found;
			return found;
		}

		internal static object Call(Component c, MethodInfo m, object arg)
		{
			try
			{
				return m.Invoke(c, m.GetParameters().Length == 0 ? null : new object[] { arg });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}
	}
}
