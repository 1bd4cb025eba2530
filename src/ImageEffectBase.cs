using UnityEngine;

[RequireComponent (typeof(Camera))]
[AddComponentMenu("")]
public class ImageEffectBase : MonoBehaviour {
	/// Provides a shader property that is set in the inspector
	/// and a material instantiated from the shader
	protected Material material {
		// The material is created lazily. HideAndDontSave keeps it out of the scene, so it has to
		// be destroyed explicitly.
		get {
			if (m_Material == null) {
				m_Material = new Material(shader);
				m_Material.hideFlags = HideFlags.HideAndDontSave;		
			}
			return m_Material;
		}
	}
	
	protected void OnDisable() {
		if( m_Material ) {
			// After destruction the reference compares equal to null, so the getter rebuilds the
			// material on the next use.
			DestroyImmediate( m_Material );
		}
	}

	Material m_Material;
	public Shader shader;
	
	protected void Start() {
		// Disable if we don't support image effects
		if (!SystemInfo.supportsImageEffects) {
			enabled = false;
			return;
		}
		// Disable the image effect if the shader can't
		// run on the users graphics card
		if (shader == null || !shader.isSupported) {
			enabled = false;
		}
	}
}
