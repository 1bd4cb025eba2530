/*
 * Sets a vehicle's body material from a list of choices and saves the chosen index. An index of -1
 * picks a random material each time it is applied.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IWVehicle : IWAsset
{
    [SerializeField, HideInInspector]
    public int MaterialIndex = -1;

    public Material[] Mats;
    public int MaterialSlot;
    public Renderer VehicleMesh;

    public override void DeSerializeCustom(object custom)
    {
        if ( custom != null)
        {
            IList l = custom as IList;
            MaterialIndex = System.Convert.ToInt32( l[ 0]);
            SetMaterial( MaterialIndex);
        }
    }

    public override object SerializeCustom()
    {
        List<object> l = new List<object>();
        l.Add( MaterialIndex);
        return l;
    }

    /// <summary>
    /// Indices below -1 or at or past Mats.Length change nothing. A MaterialSlot past the last
    /// renderer slot is clamped, e.g. slot 3 on a two-material mesh writes slot 1.
    /// </summary>
    public void SetMaterial( int idx)
    {
        if ( idx >= -1 && idx < Mats.Length)
        {
            Material mat = idx == -1 ? Mats[ Random.Range( 0, Mats.Length)] : Mats[ idx];
            // sharedMaterials returns a copy, so the array must be assigned back for the change to
            // show.
            Material[] mlst = VehicleMesh.sharedMaterials;
            int sz = mlst.Length;
            int mslot = MaterialSlot;

            if ( mslot >= sz)
            {
                mslot = sz - 1;
            }

            mlst[ mslot] = mat;            
            VehicleMesh.sharedMaterials = mlst;
        }
    }
}
