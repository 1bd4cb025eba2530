/*
 * Holds a trailer's ID, its prefab list and a settable data index.
 */
using UnityEngine;

public class TrailerProperties : MonoBehaviour 
{
    int _dataIdx;
    
    public int DataIdx
    {
        get { return _dataIdx; }
        set { _dataIdx = value; }
    }

	public int ID;
	public GameObject[] Prefab;
}
