using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Image Effects/Vortex")]
public class VortexEffect : ImageEffectBase {
	/// <summary>
	/// The radius of the distortion.
	/// </summary>    
	public Vector2 radius = new Vector2(0.4f, 0.4f);
	
	/// <summary>
	/// The maximum angle by which we will distort the screen.
	/// </summary>    
	public float angle = 50;
	
	/// <summary>
	/// The center of the Vortex.
	/// </summary>    
	public Vector2 center = new Vector2(0.5f, 0.5f);
	
	private void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
        ImageEffects.RenderDistortion (material, source, destination, angle, center, radius);
    }
}
