// Stand-in for UnityEngine (Unity 4.x): Mathf and Random. Real: Unity's formulas; Random draws from System.Random.
using System;

namespace UnityEngine
{
	public struct Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;

		public static float Abs(float f) => Math.Abs(f);
		public static int Abs(int value) => Math.Abs(value);
		public static float Sign(float f) => f >= 0f ? 1f : -1f;
		public static float Min(float a, float b) => a < b ? a : b;
		public static float Max(float a, float b) => a > b ? a : b;
		public static int Max(int a, int b) => a > b ? a : b;
		public static float Sqrt(float f) => (float)Math.Sqrt(f);
		public static float Pow(float f, float p) => (float)Math.Pow(f, p);
		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Cos(float f) => (float)Math.Cos(f);
		public static float Tan(float f) => (float)Math.Tan(f);
		public static float Acos(float f) => (float)Math.Acos(f);
		public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
		public static float Floor(float f) => (float)Math.Floor(f);
		public static int CeilToInt(float f) => (int)Math.Ceiling(f);
		public static int RoundToInt(float f) => (int)Math.Round(f);
		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
		public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
		public static float Clamp01(float value) => Clamp(value, 0f, 1f);
		public static float Lerp(float from, float to, float t) => from + (to - from) * Clamp01(t);
		public static float Repeat(float t, float length) => t - Floor(t / length) * length;

		public static float LerpAngle(float a, float b, float t)
		{
			float d = Repeat(b - a, 360f);
			return a + (d > 180f ? d - 360f : d) * Clamp01(t);
		}

		public static float MoveTowards(float current, float target, float maxDelta) =>
			Abs(target - current) <= maxDelta ? target : current + Sign(target - current) * maxDelta;
	}

	/// <summary>
	/// Both overloads draw from the process-wide System.Random.Shared, which is not seeded from
	/// anything here, so the numbers never follow the sequence Unity's own generator would give.
	/// </summary>
	public static class Random
	{
		public static int Range(int min, int max) => max > min ? System.Random.Shared.Next(min, max) : min;
		public static float Range(float min, float max) => min + (max - min) * (System.Random.Shared.Next(0x1000001) / 16777216f);
	}
}
