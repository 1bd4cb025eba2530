/*
 * Places a sub-level's cells inside a parent level by matching a point in the sub-level, the
 * anchor, to a point in the parent, the attach location. It is built from a parsed dictionary, and
 * GetKey and GetReverseKey move "x_y" cell keys between the two grids by the offset attach minus
 * anchor.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

[System.Serializable]
public class IWSubLevel
{
    public string Name;
    public Vector2 AttachLocation;  
    public Vector2 AnchorLocation;
    public bool LoadCells = false;
    public bool LoadAssets = false;
    public bool AnchorFoldout
    {
        get
        {
            return _anchorFoldout;
        }
        set
        {
            _anchorFoldout = value;
        }
    }

    public bool AttachFoldout
    {
        get
        {
            return _attachFoldout;
        }
        set
        {
            _attachFoldout = value;
        }
    }

    public bool Foldout
    {
        get
        {
            return _foldout;
        }
        set
        {
            _foldout = value;
        }
    }
    /// <summary>
    /// Private without SerializeField, so Unity does not save these flags with the public fields.
    /// </summary>
    private bool _attachFoldout = false;
    private bool _anchorFoldout = false;
    private bool _foldout = false;

    public IWSubLevel()
    {
    }

    /// <summary>
    /// "attach" and "anchor" must be lists of two integers boxed as long, as JSON parsers yield; an
    /// int or double in those slots fails the unboxing cast.
    /// </summary>
    public IWSubLevel( IDictionary d)
    {
        Name = d["name"] as string;

        IList at = d["attach"] as IList;
        IList an = d["anchor"] as IList;

        AttachLocation.x = (int) (long) at[0];
        AttachLocation.y = (int) (long) at[1];
        AnchorLocation.x = (int) (long) an[0];
        AnchorLocation.y = (int) (long) an[1];

        LoadCells = SSTools.GetDictBool("loadcells", d);
        LoadAssets = SSTools.GetDictBool("loadassets", d);


    }

    /// <summary>
    /// Maps a sub-level key to a parent key: attach (10,5), anchor (2,1) and "3_4" give 3+10-2 and
    /// 4+5-1, so "11_8".
    /// </summary>
    public string GetKey( string dkey)
    {
        // The first underscore splits the key, so negative parts such as "-3_4" still parse; a key
        // without one throws.
        int idx = dkey.IndexOf( "_");
        int x = int.Parse( dkey.Substring( 0, idx));
        int y = int.Parse( dkey.Substring( idx + 1));

        x += Mathf.RoundToInt( AttachLocation.x);
        x += Mathf.RoundToInt( AnchorLocation.x) * -1;

        y += Mathf.RoundToInt( AttachLocation.y);
        y += Mathf.RoundToInt( AnchorLocation.y) * -1;

        return x.ToString() + "_" + y.ToString();
    }

    /// <summary>
    /// Inverse of GetKey: with the same locations, "11_8" gives 11-10+2 and 8-5+1, back to "3_4".
    /// </summary>
    public string GetReverseKey( string dkey)
    {
        int idx = dkey.IndexOf( "_");
        int x = int.Parse( dkey.Substring( 0, idx));
        int y = int.Parse( dkey.Substring( idx + 1));

        x -= Mathf.RoundToInt( AttachLocation.x);
        x += Mathf.RoundToInt( AnchorLocation.x);

        y -= Mathf.RoundToInt( AttachLocation.y);
        y += Mathf.RoundToInt( AnchorLocation.y);

        return x.ToString() + "_" + y.ToString();
    }


}
