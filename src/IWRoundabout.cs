/*
 * Shows a direction arrow on a roundabout cell for the route a vehicle takes through it. The entry
 * side sets a yaw of 0, 90, 180 or 270 degrees, and the exit side's position relative to the entry
 * picks one of the four arrows, so one set of four arrows serves every approach. Only one arrow is
 * shown per cell at a time: the last one is hidden before the new one is parented to the cell and
 * enabled.
 */
using UnityEngine;

public class IWRoundabout : IWCell
{
    /// <summary>
    /// Must hold at least four arrows, indexed relative to the entry side: 0 for the first side met
    /// in the table (South entry to East exit), 1 for the opposite side, 2 for the remaining side,
    /// 3 for leaving by the entry side.
    /// </summary>
    public GameObject[] Arrows;

    public override void ShowDirectionArrow( IWDirection cellentry, IWDirection cellexit)
    {
        // Stays 0 for a South entry; the other entries rotate the same arrows, e.g. West in and
        // North out picks Arrows[2] turned 90 degrees.
        float angle = 0.0f;
        GameObject arrow = null;

        if ( cellentry == IWDirection.IWSouth)
        {
            if ( cellexit == IWDirection.IWEast)
            {
                arrow = Arrows[0];
            }
            else if ( cellexit == IWDirection.IWNorth)
            {
                arrow = Arrows[1];
            }
            else if ( cellexit == IWDirection.IWWest)
            {
                arrow = Arrows[2];
            }
            else if ( cellexit == IWDirection.IWSouth)
            {
                arrow = Arrows[3];
            }
        }
        else if ( cellentry == IWDirection.IWWest)
        {
            angle = 90;
            if ( cellexit == IWDirection.IWSouth)
            {
                arrow = Arrows[0];
            }
            else if ( cellexit == IWDirection.IWEast)
            {
                arrow = Arrows[1];
            }
            else if ( cellexit == IWDirection.IWNorth)
            {
                arrow = Arrows[2];
            }
            else if ( cellexit == IWDirection.IWWest)
            {
                arrow = Arrows[3];
            }
        }        
        else if ( cellentry == IWDirection.IWNorth)
        {
            angle = 180;
            if ( cellexit == IWDirection.IWWest)
            {
                arrow = Arrows[0];
            }
            else if ( cellexit == IWDirection.IWSouth)
            {
                arrow = Arrows[1];
            }
            else if ( cellexit == IWDirection.IWEast)
            {
                arrow = Arrows[2];
            }
            else if ( cellexit == IWDirection.IWNorth)
            {
                arrow = Arrows[3];
            }
        }  
        else if ( cellentry == IWDirection.IWEast)
        {
            angle = 270;
            if ( cellexit == IWDirection.IWNorth)
            {
                arrow = Arrows[0];
            }
            else if ( cellexit == IWDirection.IWWest)
            {
                arrow = Arrows[1];
            }
            else if ( cellexit == IWDirection.IWSouth)
            {
                arrow = Arrows[2];
            }
            else if ( cellexit == IWDirection.IWEast)
            {
                arrow = Arrows[3];
            }
        }

       
        // A direction pair that matches no branch leaves arrow null, so the previously shown arrow
        // stays visible.
        if ( arrow != null)
        {
            if ( _activeDirectionArrow != null)
            {
                _activeDirectionArrow.SetActive( false);
            }
            
            // Reparenting and zeroing the local position moves a shared arrow onto this cell, so
            // an arrow used by another cell leaves that cell.
            arrow.transform.parent = Transf;
            arrow.transform.localPosition = Vector3.zero;
            arrow.transform.localEulerAngles = new Vector3( 0, angle, 0);
            arrow.SetActive( true);
            _activeDirectionArrow = arrow;
        }        
    }


}
