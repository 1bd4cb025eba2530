/*
 * Cycles one material slot of the lights renderer through Mats, moving to the next material every
 * CycleTime seconds and wrapping to the first.
 */
using UnityEngine;

public class IWXmasTree : IWAsset
{
    public float CycleTime = 1.0f;
    public Renderer LightsRenderer;
    public Material[] Mats;
    public int MaterialSlot;

    int _midx;
    float _changeTime;

    public IWXmasTree()
    {
    }

    public void Start()
    {
        _changeTime = Time.time + CycleTime;
    }

    public void Update()
    {
        if ( Time.time > _changeTime)
        {
            _changeTime = Time.time + CycleTime;
            // _midx starts at 0, so with three materials the first change shows Mats[1], then 2,
            // then 0.
            _midx++;
            _midx %= Mats.Length;

            Material[] mlst = LightsRenderer.sharedMaterials;
            mlst[ MaterialSlot] = Mats[ _midx];            
            LightsRenderer.sharedMaterials = mlst;            
        }
    }
}
