/*
 * A serializable set of three material references that can be edited in the Unity inspector.
 */
using UnityEngine;

[System.Serializable]
public class MaterialMap
{
	public Material Target;
	public Material Source;
	public Material Default;
}
