// Stand-in for Unity's Instantiate: clones a GameObject hierarchy, creating each component with its constructor
// and copying its serialized fields (a null array as an empty one), with references into the hierarchy pointed at the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		internal static Component Counterpart(GameObject original, GameObject clone, Component c)
		{
			List<Component> a = new List<Component>(), b = new List<Component>();
			original.Collect(typeof(Component), true, a);
			clone.Collect(typeof(Component), true, b);
			return b[a.IndexOf(c)];
		}

		internal static GameObject Clone(GameObject original, Pose? pose)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject root = Copy(original, null, map);
			root.name = original.name + "(Clone)";
			Transform src = original.transform, dst = root.transform;
			dst._localPosition = pose.HasValue ? pose.Value.position : src.position;
			dst._localRotation = pose.HasValue ? pose.Value.rotation : src.rotation;
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				Component from = pair.Key as Component;
				if (from != null && !(from is Transform)) CopyFields(from, pair.Value, from.GetType(), typeof(Component), map);
			}
			Engine.Register(root);
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Value is GameObject && pair.Value != root) Engine.Register((GameObject)pair.Value);
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Value is Component) Engine.Track((Component)pair.Value);
			Engine.ActiveChanged(root, true);
			return root;
		}

		static GameObject Copy(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name, true);
			go.tag = src.tag;
			go.layer = src.layer;
			go._activeSelf = src._activeSelf;
			map[src] = go;
			foreach (Component c in src._components)
			{
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy._gameObject = go;
				go._components.Add(copy);
				map[c] = copy;
			}
			Transform t = (Transform)map[src.transform];
			go.SetTransform(t);
			t._localPosition = src.transform._localPosition;
			t._localRotation = src.transform._localRotation;
			t._localScale = src.transform._localScale;
			t._parent = parent;
			if (parent != null) parent._children.Add(t);
			foreach (Transform child in src.transform._children) Copy(child.gameObject, t, map);
			return go;
		}

		static void CopyFields(object from, object to, Type type, Type stop, Dictionary<Object, Object> map)
		{
			for (Type t = type; t != null && t != stop && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
					object value;
					if (CopyValue(f.GetValue(from), f.FieldType, map, out value)) f.SetValue(to, value);
				}
			}
		}

		static bool CopyValue(object v, Type type, Dictionary<Object, Object> map, out object result)
		{
			result = v;
			if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface) return false;
			if (v == null && type.IsArray) v = Array.CreateInstance(type.GetElementType(), 0);
			// A null value of a [Serializable] class field stays null in the clone here, unlike
			// Unity, whose serializer does not keep null for such classes and gives the clone a
			// new instance.
			if (v == null || type.IsPrimitive || type.IsEnum || type == typeof(string)) return true;
			if (v is Object)
			{
				Object mapped;
				if (map.TryGetValue((Object)v, out mapped)) result = mapped;
				return true;
			}
			if (type.IsArray)
			{
				Array a = (Array)v;
				Array copy = Array.CreateInstance(type.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					object e;
					if (CopyValue(a.GetValue(i), type.GetElementType(), map, out e)) copy.SetValue(e, i);
				}
				result = copy;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)v)
				{
					object e;
					CopyValue(item, type.GetGenericArguments()[0], map, out e);
					list.Add(e);
				}
				result = list;
				return true;
			}
			if (type.IsValueType) return true;
			if (!type.IsDefined(typeof(SerializableAttribute), false)) return false;
			object obj = Activator.CreateInstance(v.GetType(), true);
			CopyFields(v, obj, v.GetType(), null, map);
			result = obj;
			return true;
		}
	}
}
