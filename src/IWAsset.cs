/*
 * Base component for placeable level assets, run in edit mode as well as play mode. It holds the
 * prefab id, asset type, index and snap flag, plus virtual hooks through which subclasses save and
 * load extra data.
 */
using UnityEngine;

[ExecuteInEditMode]
public class IWAsset : MonoBehaviour {

    public int PrefabId;
    [SerializeField] public IWAssetType Type;
    [SerializeField][HideInInspector] private int _idx;
    [SerializeField][HideInInspector] public bool FreeSnap;
    private string _prefab;
    private Transform _transf;
    
    public virtual void DeSerializeCustom(object custom) {
        
    }

    public virtual object SerializeCustom() {
        return null;
    }
    
    public int Idx {
        get { return _idx;}
        set { _idx = value; }
    }
    
    public string Prefab {
        get { return _prefab;}
        set { _prefab = value;}
    }

    /// <summary>
    /// Looks up the transform once and reuses the cached value afterwards.
    /// </summary>
    public Transform Transf {
        get {
            if(_transf==null) _transf =transform;

            return _transf;
        }
    }

}
