// Stand-in for vp_Timer (VisionPunk, early API: In returns the timer, which has Cancel). Real: timers on Time.time, fired from a hidden object's Update;
// as with that API's timer objects, a timer equals null once it has run out or been cancelled.
using System.Collections.Generic;
using UnityEngine;

public class vp_Timer : Object
{
	public delegate void Callback();
	public delegate void ArgCallback(object args);

	static Host _host;
	Callback _callback;
	ArgCallback _argCallback;
	object _args;
	int _left;          // iterations still to run; 0 = forever
	float _interval;
	float _due;
	bool _done;

	// Fires first after `time` seconds, then every `interval` (the delay if negative) until `iterations` have run (0 = forever).
	public static vp_Timer In(float time, Callback callback, int iterations = 1, float interval = -1)
	{
		return Schedule(new vp_Timer { _callback = callback }, time, iterations, interval);
	}

	public static vp_Timer In(float time, ArgCallback callback, object arguments, int iterations, float interval)
	{
		return Schedule(new vp_Timer { _argCallback = callback, _args = arguments }, time, iterations, interval);
	}

	public void Cancel()
	{
		_done = true;
		DestroyImmediate(this);
	}

	static vp_Timer Schedule(vp_Timer t, float time, int iterations, float interval)
	{
		if (_host == null)
		{
			GameObject go = new GameObject("vp_Timer");
			go.hideFlags = HideFlags.HideInHierarchy;
			Object.DontDestroyOnLoad(go);
			_host = go.AddComponent<Host>();
		}
		t._left = iterations;
		t._interval = interval < 0 ? time : interval;
		t._due = Time.time + time;
		_host.timers.Add(t);
		return t;
	}

	class Host : MonoBehaviour
	{
		public readonly List<vp_Timer> timers = new List<vp_Timer>();

		void Update()
		{
			foreach (vp_Timer t in timers.ToArray())
			{
				if (t._done || Time.time < t._due)
					continue;
				t._due += t._interval;
				if (t._left == 1)
					t.Cancel();
				if (t._left > 0)
					t._left--;
				if (t._callback != null)
					t._callback();
				else
					t._argCallback(t._args);
			}
			timers.RemoveAll(t => t._done);
		}
	}
}
