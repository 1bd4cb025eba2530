/*
 * Holds integer arrays for vehicles and items set in the inspector.
 */
using UnityEngine;

public class IAPData : MonoBehaviour
{

    public int[] Vehicles;
    public int[] Items;

}
