/*
 * Shows text on a sign-like asset by rendering it into a texture on its own material. Text, font
 * size, background colour and scale are saved as a list and restored from it. Restoring sets a
 * dirty flag, and each Update asks the shared IWTextManager to render until the manager is free to
 * take the request. Because of ExecuteInEditMode this also runs in the editor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class IWText : IWAsset
{
    [SerializeField, HideInInspector]
    public string Text = "IWText";

    [SerializeField, HideInInspector]
    public int FontSize = 24;

    [SerializeField, HideInInspector]
    public float Scale = 1.0f;

    [SerializeField, HideInInspector]
    public Color BackColor;


    public Material BaseMaterial;    

    public Material Mat
    {
        get
        {
            return _mat;
        }
    }

    /// <summary>
    /// Set by DeSerializeCustom, cleared only once the manager has accepted the render request.
    /// </summary>
    bool _update = false;
    Material _mat;
    /// <summary>
    /// Scale captured in Awake, so each restore multiplies the original size instead of compounding
    /// the previous one.
    /// </summary>
    Vector3 _scale;

    public IWText()
    {
    }

    void Awake()
    {
        _scale = Transf.localScale;
    }

    /// <summary>
    /// Expects [text, fontSize, [r, g, b, a], scale], the same order SerializeCustom writes.
    /// </summary>
    public override void DeSerializeCustom(object custom)
    {
        IList l = custom as IList;

        Text = l[0] as string;
        FontSize = System.Convert.ToInt32( l[1]);

        IList c = l[2] as IList;

        BackColor.r = (float) System.Convert.ToDouble( c[0]);
        BackColor.g = (float) System.Convert.ToDouble( c[1]);
        BackColor.b = (float) System.Convert.ToDouble( c[2]);
        BackColor.a = (float) System.Convert.ToDouble( c[3]);

        Scale = (float) System.Convert.ToDouble( l[3]);        

        Transf.localScale = _scale * Scale;

        _update = true;       
    }

    public override object SerializeCustom()
    {
        List<object> l = new List<object>();

        l.Add( Text);
        l.Add( FontSize);

        List<float> c = new List<float>();
        c.Add( BackColor.r);
        c.Add( BackColor.g);
        c.Add( BackColor.b);
        c.Add( BackColor.a);

        l.Add( c);
        l.Add( Scale);

        return l;
    }

    protected void Update()
    {
        if ( _update)
        {
            UpdateText();
        }
    }

    void UpdateText()
    {
        if ( _update && IWTextManager.Instance != null && BaseMaterial != null)
        {
            IWTextManager t = IWTextManager.Instance;

            // A busy manager leaves _update set, so the request is tried again on the next frame.
            if ( !t.IsBusy())
            {
                _update = false;

                // A copy per sign, made once, so signs don't share one texture; later renders
                // reuse it.
                if ( _mat == null)
                {
                    _mat = new Material( BaseMaterial);                    
                }

                t.RenderText( Text, FontSize, BackColor, _mat, renderer);
            }
        }
    }
}
