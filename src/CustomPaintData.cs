/*
 * A serializable pair that names a material slot and a renderer object.
 */
using UnityEngine;

[System.Serializable]
public class CustomPaintData
{
    public int      MaterialSlot;
    public string   RendererObject;
}
