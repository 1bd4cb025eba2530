// Stand-in for UnityEngine (Unity 4.x): Time on a simulated clock that the frame loop advances.
namespace UnityEngine
{
	public static class Time
	{
		internal static float _time, _fixedTime, _realtime, _levelLoad, _frameDelta;
		static bool _inFixed;
		static int _frameCount;

		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;

		public static float time { get { return _inFixed ? _fixedTime : _time; } }
		public static float deltaTime { get { return _inFixed ? fixedDeltaTime : _frameDelta; } }
		/// <summary>
		/// This clock advances only by each simulated frame's unscaled length, unlike Unity's,
		/// which follows the wall clock.
		/// </summary>
		public static float realtimeSinceStartup { get { return _realtime; } }
		public static float unscaledDeltaTime { get { return Engine.FrameTime; } }
		public static int frameCount { get { return _frameCount; } }
		public static float timeSinceLevelLoad { get { return _time - _levelLoad; } }

		internal static void BeginFrame(float frame)
		{
			_frameCount++;
			_realtime += frame;
			_frameDelta = frame * timeScale;
			_time += _frameDelta;
		}

		internal static void BeginFixed()
		{
			_fixedTime += fixedDeltaTime;
			_inFixed = true;
		}

		internal static void EndFixed() { _inFixed = false; }

		internal static void Reset()
		{
			_time = _fixedTime = _realtime = _levelLoad = _frameDelta = 0f;
			_frameCount = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}
}
