// Stand-in for UnityEngine (Unity 4.x): the base Object, with Unity's "destroyed equals null" comparison,
// Instantiate (hierarchy clone with references remapped), Destroy and DontDestroyOnLoad.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		internal string _name = string.Empty;
		internal bool _destroyed;

		public virtual string name { get { return _name; } set { _name = value; } }
		public HideFlags hideFlags { get; set; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }

		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNull(x), yn = IsNull(y);
			if (xn || yn) return xn && yn;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }
		public static implicit operator bool(Object exists) { return !IsNull(exists); }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && IsNull(this); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		internal virtual Object CloneAsset()
		{
			return (Object)MemberwiseClone();
		}

		public static Object Instantiate(Object original) { return Clone(original, null); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone(original, new Pose { position = position, rotation = rotation });
		}

		static Object Clone(Object original, Pose? pose)
		{
			GameObject go = original is Component ? ((Component)original).gameObject : original as GameObject;
			if (go == null) return original.CloneAsset();
			GameObject clone = Cloner.Clone(go, pose);
			return original is Component ? (Object)Cloner.Counterpart(go, clone, (Component)original) : clone;
		}

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (obj != null) Engine.DestroyLater(obj, t); }
		public static void DestroyObject(Object obj) { Destroy(obj, 0f); }
		public static void DestroyImmediate(Object obj) { if (obj != null) Engine.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target is Component ? ((Component)target).gameObject : target as GameObject;
			if (go != null) go.transform.root.gameObject._dontDestroy = true;
		}

		/// <summary>
		/// Only components are gathered here, while Unity's FindObjectsOfType also returns other
		/// loaded objects of the type, such as game objects.
		/// </summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (Component c in Engine.LiveComponents(type)) found.Add(c);
			return found.ToArray();
		}
	}

	internal struct Pose
	{
		public Vector3 position;
		public Quaternion rotation;
	}
}
