// Stand-in for NGUI 3.x: EventDelegate, a callback in an event list. Delegates compare equal by their callback;
// Execute skips a destroyed target's callback and logs a failing one, as NGUI does in a player build.
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
	public delegate void Callback();

	public bool oneShot;
	Callback mCallback;

	public EventDelegate(Callback call) { mCallback = call; }

	public override bool Equals(object obj)
	{
		EventDelegate ed = obj as EventDelegate;
		object cb = ed != null ? ed.mCallback : obj as Callback;
		return mCallback != null && mCallback.Equals(cb);
	}

	public override int GetHashCode() { return mCallback != null ? mCallback.GetHashCode() : 0; }

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del != null)
			{
				UnityEngine.Object target = del.mCallback != null ? del.mCallback.Target as UnityEngine.Object : null;
				try { if (del.mCallback != null && (ReferenceEquals(target, null) || target)) del.mCallback(); }
				catch (Exception ex) { Debug.LogError(ex); }
				if (i >= list.Count) break;
				if (list[i] != del) continue;
				if (del.oneShot) { list.RemoveAt(i); continue; }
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
