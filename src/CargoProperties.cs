/*
 * Holds a cargo type's Inspector settings: its ID, trailer material and material slot, and prefab,
 * plus a data index set from code.
 */
using UnityEngine;

public class CargoProperties : MonoBehaviour
{
    public int  ID;
    public int  TrailerMaterialSlot;
    public Material TrailerMaterial;
    public GameObject Prefab;
    private int _dataIdx;

    public int DataIdx {get {return _dataIdx;} set {_dataIdx = value;}}
}
