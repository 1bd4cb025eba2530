// Stand-in for UnityEngine (Unity 4.x): Matrix4x4. Real: Unity's column-vector 4x4 math.
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	[InlineArray(16)]
	struct Float16 { float e; }

	public struct Matrix4x4
	{
		Float16 m; // element (row, column) at row + 4 * column, as Unity stores it

		public float this[int row, int column]
		{
			get => m[row + column * 4];
			set => m[row + column * 4] = value;
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			var r = new Matrix4x4();
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					for (int k = 0; k < 4; k++)
						r[i, j] += a[i, k] * b[k, j];
			return r;
		}

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			var r = new Matrix4x4();
			Vector3[] cols = { q * new Vector3(s.x, 0f, 0f), q * new Vector3(0f, s.y, 0f), q * new Vector3(0f, 0f, s.z), pos };
			for (int c = 0; c < 4; c++) { r[0, c] = cols[c].x; r[1, c] = cols[c].y; r[2, c] = cols[c].z; }
			r[3, 3] = 1f;
			return r;
		}

		public Matrix4x4 inverse
		{
			get
			{
				var a = new double[4, 8];
				for (int i = 0; i < 4; i++) { for (int j = 0; j < 4; j++) a[i, j] = this[i, j]; a[i, i + 4] = 1.0; }
				for (int c = 0; c < 4; c++)
				{
					int p = c;
					for (int i = c + 1; i < 4; i++) if (Math.Abs(a[i, c]) > Math.Abs(a[p, c])) p = i;
					if (a[p, c] == 0.0) return new Matrix4x4();
					for (int j = 0; j < 8; j++) (a[c, j], a[p, j]) = (a[p, j], a[c, j]);
					double d = a[c, c];
					for (int j = 0; j < 8; j++) a[c, j] /= d;
					for (int i = 0; i < 4; i++)
						if (i != c) { double f = a[i, c]; for (int j = 0; j < 8; j++) a[i, j] -= f * a[c, j]; }
				}
				var r = new Matrix4x4();
				for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) r[i, j] = (float)a[i, j + 4];
				return r;
			}
		}

		float Row(int i, Vector3 v) => this[i, 0] * v.x + this[i, 1] * v.y + this[i, 2] * v.z;

		public Vector3 MultiplyVector(Vector3 v) => new Vector3(Row(0, v), Row(1, v), Row(2, v));
		public Vector3 MultiplyPoint3x4(Vector3 p) => MultiplyVector(p) + new Vector3(this[0, 3], this[1, 3], this[2, 3]);
		public Vector3 MultiplyPoint(Vector3 p) => MultiplyPoint3x4(p) / (Row(3, p) + this[3, 3]);
	}
}
