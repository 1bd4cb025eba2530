// Stand-in for UnityEngine (Unity 4.x): rendering types. Plain: nothing is drawn (cameras still call their scripts' render
// messages); materials keep their properties, textures keep their pixels (real PNG encode/decode); fixed screen values.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		static readonly List<Camera> enabledCameras = new List<Camera>();
		static readonly Dictionary<Type, MethodInfo> imageEffects = new Dictionary<Type, MethodInfo>();

		[field: SerializeField] public float fieldOfView { get; set; } = 60f;
		[field: SerializeField] public float farClipPlane { get; set; } = 1000f;
		[field: SerializeField] public float orthographicSize { get; set; } = 5f;
		[field: SerializeField] public Color backgroundColor { get; set; }
		[field: SerializeField] public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		[field: SerializeField] public float[] layerCullDistances { get; set; } = new float[32];
		[field: SerializeField] public RenderTexture targetTexture { get; set; }

		public static Camera main
		{
			get
			{
				foreach (Camera c in enabledCameras)
					if (c != null && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		void OnEnable() { enabledCameras.Add(this); }
		void OnDisable() { enabledCameras.Remove(this); }

		public void Render() { Rendered(); }

		internal static void RenderAll()
		{
			foreach (Camera c in enabledCameras.ToArray())
				if (c != null) c.Rendered();
		}

		// What Unity's renderer calls on the camera's scripts once it has drawn (nothing, here): OnPostRender, then
		// OnRenderImage on each image effect in turn, each one's destination the next one's source, the last one's
		// the camera's target (the screen when none).
		void Rendered()
		{
			List<MonoBehaviour> effects = null;
			foreach (Component c in gameObject._components.ToArray())
			{
				MonoBehaviour s = c as MonoBehaviour;
				if (s == null || !s.isActiveAndEnabled) continue;
				Engine.Call(s, "OnPostRender");
				if (OnRenderImage(s) != null) (effects ??= new List<MonoBehaviour>()).Add(s);
			}
			if (effects == null) return;
			RenderTexture source = RenderTexture.GetTemporary(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 1);
			for (int i = 0; i < effects.Count; i++)
			{
				RenderTexture destination = i == effects.Count - 1 ? targetTexture : RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 1);
				try
				{
					OnRenderImage(effects[i]).Invoke(effects[i], new object[] { source, destination });
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException);
				}
				source = destination;
			}
		}

		static MethodInfo OnRenderImage(MonoBehaviour s)
		{
			Type type = s.GetType();
			MethodInfo m;
			if (imageEffects.TryGetValue(type, out m)) return m;
			for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethod("OnRenderImage", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, new[] { typeof(RenderTexture), typeof(RenderTexture) }, null);
			imageEffects[type] = m;
			return m;
		}

		/// <summary>
		/// The projection here always uses perspective from fieldOfView, and orthographicSize plays
		/// no part in it. Unity instead projects orthographically when the camera is set to
		/// orthographic.
		/// </summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float w = rect.width * Screen.width, h = rect.height * Screen.height;
			float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * p.z;
			return new Vector3(rect.x * Screen.width + (p.x / (t * w / h) + 1f) * 0.5f * w, rect.y * Screen.height + (p.y / t + 1f) * 0.5f * h, p.z);
		}
	}

	public class Light : Behaviour
	{
		[field: SerializeField] public Color color { get; set; } = Color.white;
		[field: SerializeField] public float intensity { get; set; } = 1f;
	}

	public class Renderer : Component
	{
		[SerializeField] Material[] mats = new Material[0];
		readonly HashSet<Material> owned = new HashSet<Material>();

		[field: SerializeField] public bool enabled { get; set; } = true;
		[field: SerializeField] public bool useLightProbes { get; set; }

		public Material sharedMaterial => mats.Length > 0 ? mats[0] : null;
		public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = (Material[])value.Clone(); }

		public Material material
		{
			get => mats.Length > 0 ? Own(0) : null;
			set
			{
				if (mats.Length == 0) mats = new Material[1];
				mats[0] = value;
				owned.Add(value);
			}
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < mats.Length; i++) Own(i);
				return sharedMaterials;
			}
			set
			{
				sharedMaterials = value;
				owned.UnionWith(value);
			}
		}

		// As in Unity, the first access through material(s) gives this renderer its own copy.
		Material Own(int i)
		{
			Material m = mats[i];
			if (m != null && !owned.Contains(m))
			{
				m = mats[i] = new Material(m) { name = m.name + " (Instance)" };
				owned.Add(m);
			}
			return m;
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer { }

	public class Shader : Object
	{
		/// <summary>
		/// This is always true here, while Unity reports whether the shader can run on the current
		/// graphics device.
		/// </summary>
		public bool isSupported => true;
	}

	public class Material : Object
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public Shader shader { get; set; }

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			CopyPropertiesFromMaterial(source);
		}

		/// <summary>
		/// Only the name in quotes after Shader is read from the text, and no properties are taken
		/// from it. Unity 4 builds the whole shader from the source it is given.
		/// </summary>
		public Material(string contents)
		{
			shader = new Shader { name = Regex.Match(contents, "Shader\\s*\"([^\"]*)\"").Groups[1].Value };
		}

		public Texture mainTexture
		{
			get { Texture t; textures.TryGetValue("_MainTex", out t); return t; }
			set => textures["_MainTex"] = value;
		}

		/// <summary>
		/// Both are fixed values in this stub. In Unity, passCount counts the shader's passes, and
		/// SetPass readies the chosen pass for drawing.
		/// </summary>
		public int passCount => 1;
		public bool SetPass(int pass) => true;

		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
		public float GetFloat(string propertyName) { float f; floats.TryGetValue(propertyName, out f); return f; }
		public void SetTexture(string propertyName, Texture texture) { textures[propertyName] = texture; }

		public void CopyPropertiesFromMaterial(Material mat)
		{
			floats.Clear();
			textures.Clear();
			foreach (var p in mat.floats) floats[p.Key] = p.Value;
			foreach (var p in mat.textures) textures[p.Key] = p.Value;
		}

		internal override Object CloneAsset() { return new Material(this); }
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public enum TextureFormat { ARGB32 = 5, RGB24 = 3 }

	public class Texture2D : Texture
	{
		Color32[] pixels;

		/// <summary>
		/// The format and mipmap arguments are ignored here: pixels are always kept as 32-bit
		/// colours with no mip levels. Unity builds the texture in the format it is given.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			pixels = new Color32[width * height];
		}

		public void SetPixels32(Color32[] colors) { pixels = (Color32[])colors.Clone(); }
		public void Apply() { }

		// Render textures never hold pixels here (nothing is drawn), so the read leaves this texture as it is.
		public void ReadPixels(Rect source, int destX, int destY) { }

		public byte[] EncodeToPNG()
		{
			int stride = width * 4 + 1;
			byte[] raw = new byte[height * stride];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[(height - 1 - y) * width + x];
					int o = y * stride + 1 + x * 4;
					raw[o] = c.r;
					raw[o + 1] = c.g;
					raw[o + 2] = c.b;
					raw[o + 3] = c.a;
				}
			MemoryStream z = new MemoryStream();
			using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw);
			byte[] ihdr = new byte[13];
			BinaryPrimitives.WriteInt32BigEndian(ihdr, width);
			BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), height);
			ihdr[8] = 8;
			ihdr[9] = 6;
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			Chunk(png, "IHDR", ihdr);
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] b = new byte[12 + data.Length];
			BinaryPrimitives.WriteInt32BigEndian(b, data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, b, 4);
			data.CopyTo(b, 8);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8 + data.Length; i++)
			{
				crc ^= b[i];
				for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (0u - (crc & 1)));
			}
			BinaryPrimitives.WriteUInt32BigEndian(b.AsSpan(8 + data.Length), ~crc);
			s.Write(b);
		}

		// Reads the PNGs EncodeToPNG writes: 8-bit RGBA, not interlaced, rows unfiltered.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 8 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
			int w = 0, h = 0;
			bool header = false;
			MemoryStream idat = new MemoryStream();
			for (int pos = 8; pos + 8 <= data.Length;)
			{
				int len = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(pos));
				string type = Encoding.ASCII.GetString(data, pos + 4, 4);
				if (type == "IHDR")
				{
					w = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(pos + 8));
					h = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(pos + 12));
					if (data[pos + 16] != 8 || data[pos + 17] != 6 || data[pos + 20] != 0) return false;
					header = true;
				}
				else if (type == "IDAT") idat.Write(data, pos + 8, len);
				else if (type == "IEND") break;
				pos += 12 + len;
			}
			if (!header) return false;
			int stride = w * 4 + 1;
			byte[] raw = new byte[h * stride];
			idat.Position = 0;
			using (ZLibStream zs = new ZLibStream(idat, CompressionMode.Decompress)) zs.ReadExactly(raw);
			Color32[] px = new Color32[w * h];
			for (int y = 0; y < h; y++)
			{
				if (raw[y * stride] != 0) return false;
				for (int x = 0; x < w; x++)
				{
					int o = y * stride + 1 + x * 4;
					px[(h - 1 - y) * w + x] = new Color32(raw[o], raw[o + 1], raw[o + 2], raw[o + 3]);
				}
			}
			width = w;
			height = h;
			pixels = px;
			return true;
		}
	}

	public enum RenderTextureFormat { ARGB32 = 0 }

	public enum RenderTextureReadWrite { Default = 0 }

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		/// <summary>
		/// Each call here makes a new texture and ReleaseTemporary does nothing, while Unity hands
		/// back released temporaries from a pool.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
		{
			return new RenderTexture { width = width, height = height };
		}

		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];

		public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
		public int subMeshCount { get; set; } = 1;
		public void RecalculateNormals() { }
	}

	public class MeshFilter : Component
	{
		Mesh owned;

		[field: SerializeField] public Mesh sharedMesh { get; set; }

		// As in Unity, mesh gives this filter its own copy of the shared mesh.
		public Mesh mesh
		{
			get
			{
				if (sharedMesh != null && !ReferenceEquals(sharedMesh, owned)) sharedMesh = owned = (Mesh)Instantiate(sharedMesh);
				return sharedMesh;
			}
			set => sharedMesh = owned = value;
		}
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public static class GL
	{
		public const int QUADS = 7;
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Vertex3(float x, float y, float z) { }
		public static void LoadOrtho() { }
		public static void PushMatrix() { }
		public static void PopMatrix() { }
	}

	public static class RenderSettings
	{
		public static bool fog { get; set; }
		public static Color ambientLight { get; set; }
		public static Material skybox { get; set; }
	}

	public static class QualitySettings
	{
		static int level = 1;
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
		public static int GetQualityLevel() => level;
	}

	public class Sprite : Object { }

	public class ParticleSystem : Component
	{
		[field: SerializeField] public float emissionRate { get; set; } = 10f;
		[field: SerializeField] public float startLifetime { get; set; } = 5f;
		[field: SerializeField] public float gravityModifier { get; set; }
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static int sleepTimeout { get; set; } = -2;

		/// <summary>
		/// The new size applies at once here, while Unity switches resolution only when the current
		/// frame has finished.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public static class SystemInfo
	{
		public static bool supportsImageEffects => true;
		public static int systemMemorySize => 2048;
		public static string deviceModel => "Stand-in PC";
		public static string graphicsDeviceName => "Stand-in GPU";
	}
}
