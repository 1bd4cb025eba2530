// Stand-in for NGUI 3.x: EventDelegate, a callback in an event list, serialized as target and method name so that a
// cloned button calls its clone. Execute skips a destroyed target's callback and logs a failing one, as NGUI does.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	Callback mCallback;

	public EventDelegate() { }

	public EventDelegate(Callback call)
	{
		mCallback = call;
		mTarget = call.Target as MonoBehaviour;
		mMethodName = call.Method.Name;
	}

	Callback callback
	{
		get
		{
			for (Type t = mTarget != null ? mTarget.GetType() : null; mCallback == null && t != null; t = t.BaseType)
			{
				System.Reflection.MethodInfo m = t.GetMethod(mMethodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
					| System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null) mCallback = (Callback)Delegate.CreateDelegate(typeof(Callback), mTarget, m);
			}
			return mCallback;
		}
	}

	public override bool Equals(object obj)
	{
		EventDelegate ed = obj as EventDelegate;
		object cb = ed != null ? ed.callback : obj as Callback;
		return callback != null && callback.Equals(cb);
	}

	public override int GetHashCode() { return callback != null ? callback.GetHashCode() : 0; }

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del != null)
			{
				Callback cb = del.callback;
				UnityEngine.Object target = cb != null ? cb.Target as UnityEngine.Object : null;
				try { if (cb != null && (ReferenceEquals(target, null) || target)) cb(); }
				catch (Exception ex) { Debug.LogError(ex); }
				if (i >= list.Count) break;
				// NGUI would also remove a one-shot delegate from the list at this point, but this
				// stub has no one-shot flag, so every entry stays after it runs.
				if (list[i] != del) continue;
			}
			++i;
		}
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		EventDelegate del = new EventDelegate(callback);
		Set(list, del);
		return del;
	}

	public static void Set(List<EventDelegate> list, EventDelegate del)
	{
		list.Clear();
		list.Add(del);
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		foreach (EventDelegate d in list) if (d != null && d.Equals(callback)) return d;
		EventDelegate del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}

	public static void Add(List<EventDelegate> list, EventDelegate del)
	{
		foreach (EventDelegate d in list) if (d != null && d.Equals(del)) return;
		list.Add(del);
	}
}
