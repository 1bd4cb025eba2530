// Stand-in for Unity 4 Standard Assets: ImageEffects.RenderDistortion, MeshCombineUtility and four image-effect components.
// Plain: effects draw nothing; Combine builds the combined vertex list only.
using System.Collections.Generic;
using UnityEngine;

public static class ImageEffects
{
	// The shader's _CenterRadius vector is kept as four floats, the material stand-in having no vector properties.
	public static void RenderDistortion(Material material, RenderTexture source, RenderTexture destination, float angle, Vector2 center, Vector2 radius)
	{
		material.SetFloat("_Angle", angle * Mathf.Deg2Rad);
		material.SetFloat("_CenterRadius.x", center.x);
		material.SetFloat("_CenterRadius.y", center.y);
		material.SetFloat("_CenterRadius.z", radius.x);
		material.SetFloat("_CenterRadius.w", radius.y);
		Graphics.Blit(source, destination, material);
	}
}

public static class MeshCombineUtility
{
	public struct MeshInstance
	{
		public Mesh mesh;
		public int subMeshIndex;
		public Matrix4x4 transform;
	}

	public static Mesh Combine(MeshInstance[] combines, bool generateStrips)
	{
		List<Vector3> vertices = new List<Vector3>();
		foreach (MeshInstance mi in combines)
			foreach (Vector3 v in mi.mesh.vertices)
				vertices.Add(mi.transform.MultiplyPoint(v));
		return new Mesh { vertices = vertices.ToArray() };
	}
}

public class ColorCorrectionEffect : MonoBehaviour { }

public class GlowEffectThreshold : MonoBehaviour { }

public class MotionBlurEdge : MonoBehaviour { }

public class Generate2DReflection : MonoBehaviour { }
