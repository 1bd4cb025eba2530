/*
 * Renders a label through an offscreen camera into a 256x64 texture that is placed on a given
 * material and renderer. RenderText sets the label and camera background and marks the manager
 * busy. A coroutine then waits for the end of the frame and runs DoRenderText, which copies the
 * camera image into the material's texture and clears the busy flag. Callers must check IsBusy
 * first, since a second request would overwrite the shared label before the first is drawn.
 */
using UnityEngine;
using System.Collections;

public class IWTextManager : MonoBehaviour
{
    public Camera TextCamera;
    public UILabel TextLabel;

    public static IWTextManager Instance
    {
        get
        {
            return _instance;
        }
    }

    public IWTextManager()
    {
    }

    bool _busy = false;
    /// <summary>
    /// Set in Awake, so the last manager to wake is the one every caller uses.
    /// </summary>
    static IWTextManager _instance;

    IEnumerator _RenderText( Material mat, Renderer r)
    {
        yield return new WaitForEndOfFrame();
        DoRenderText( mat, r);
    }

    void Awake()
    {
        _instance = this;
    }

    void DoRenderText( Material mat, Renderer r)
    {
        // Borrowed from Unity's pool and released once its pixels are copied.
        RenderTexture rend = RenderTexture.GetTemporary( 256, 64, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 1);        
        TextCamera.targetTexture = rend;

        TextCamera.Render();

        RenderTexture.active = rend;
        
        // The material's Texture2D is reused once the renderer shows that material, as when a sign is
        // drawn again; otherwise, as for a copy still holding its base material's texture, a 256x64
        // texture is created.
        Texture2D texture = r.sharedMaterial == mat ? mat.mainTexture as Texture2D : null;

        if ( texture == null)
        {
            texture = new Texture2D( 256, 64, TextureFormat.ARGB32, false);
        }

        // Reads from RenderTexture.active, so the copy must happen before it is reset.
        texture.ReadPixels( new Rect( 0, 0, 256, 64), 0, 0);
        texture.Apply();
        RenderTexture.active = null;
        TextCamera.targetTexture = null;
        RenderTexture.ReleaseTemporary( rend);
        mat.mainTexture = texture;

        r.material = mat;

        _busy = false;
    }

    public bool IsBusy()
    {
        return _busy;
    }

    public void RenderText( string text, int size, Color backColor, Material mat, Renderer r)
    {
        TextLabel.text = text;
        TextLabel.fontSize = size;
        TextCamera.backgroundColor = backColor;
        _busy = true;

        StartCoroutine( _RenderText( mat, r));       
    }
}
