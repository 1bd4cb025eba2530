/*
 * After the camera renders, draws a full-screen quad that writes alpha 1 and no color.
 */
using UnityEngine;

public class CameraDeAlpha : MonoBehaviour {

	private Material mat;
	
	void OnPostRender() {
		// The shader material is built once, on first use, and hidden from the scene and from
		// saving.
		if( mat == null ) {
			mat = new Material( "Shader \"Hidden/Alpha\" {"+
				               "SubShader {"+
				               	"    Pass {"+
					            	"        ZTest Always Cull Off ZWrite Off"+
					            	"        ColorMask A"+
					            	"        Color (1,1,1,1)"+
					            	"    }"+
				               "}"+
					           "}" );
			mat.shader.hideFlags = HideFlags.HideAndDontSave;
			mat.hideFlags = HideFlags.HideAndDontSave;
		}
		GL.PushMatrix();
		// Orthographic space maps 0..1 to the screen, so the quad covers all of it.
		GL.LoadOrtho();
		for (int i = 0; i < mat.passCount; ++i) {
			mat.SetPass( i );
			GL.Begin( GL.QUADS );
			GL.Vertex3( 0, 0, 0.1f );
			GL.Vertex3( 1, 0, 0.1f );
			GL.Vertex3( 1, 1, 0.1f );
			GL.Vertex3( 0, 1, 0.1f );
			GL.End();
		}
		
		GL.PopMatrix();
	}
}
