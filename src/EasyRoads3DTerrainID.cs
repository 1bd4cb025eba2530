/*
 * Stores one public id string on an object and runs in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EasyRoads3DTerrainID : MonoBehaviour
{
	public string terrainid;
}
