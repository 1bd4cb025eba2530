/*
 * Cargo with a swappable material slot and a pickup effect. ActivatePickup turns the collider and
 * the effect on or off together, and Reset puts DefaultMaterial back in MaterialSlot.
 */
using UnityEngine;

public class LightCargo : CargoBase
{
    public int MaterialSlot;
    public Renderer CargoRenderer;
    public Material DefaultMaterial;
    public GameObject Effect;


    public void ActivatePickup(bool activate)
    {
        collider.enabled = activate;
        Effect.SetActive(activate);
    }

    //Override default Reset
    public override void Reset()
    {
        base.Reset();

        if (CargoRenderer != null)
        {
            // sharedMaterials returns a copy of the array, so the edited array has to be assigned
            // back.
            Material[] ms = CargoRenderer.sharedMaterials;
            ms[MaterialSlot] = DefaultMaterial;
            CargoRenderer.sharedMaterials = ms;
        }
    }
}
