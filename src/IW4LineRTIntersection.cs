/*
 * Picks which of six arrow objects to show as a vehicle passes through a four-way cell. The choice
 * depends on the side it enters, the side it leaves, and which third side is also open as an exit.
 * ShowDirectionArrow runs a fixed series of checks in which the last match wins. It then hides the
 * arrow it showed before and records the new one in the inherited _activeDirectionArrow field.
 */
using UnityEngine;

public class IW4LineRTIntersection : IWCell {

    public GameObject RightOn;
    public GameObject RightOff;
    public GameObject LeftOn;
    public GameObject LeftOff;
    public GameObject StraightL;
    public GameObject StraightR;
    
    /// <summary>
    /// Each group of four checks below is one case turned through the four sides, e.g. North to
    /// West, South to East, West to South, East to North. The checks do not exclude each other.
    /// When both candidate third sides are exits, a later group overwrites an earlier one, so North
    /// to West with South and East both open ends on RightOn, not RightOff.
    /// </summary>
    public override void ShowDirectionArrow(IWDirection cellentry, IWDirection cellexit) {
        GameObject arrow = null;
        if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWSouth))
        {
            arrow = RightOff;
        }
        if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWNorth))
        {
            arrow = RightOff;
        }
        if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWEast))
        {
            arrow = RightOff;
        }
        if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWWest)) 
        {
            arrow = RightOff;   
        }
        // Same turns as the group above, but keyed on the opposite third side; being later, it
        // wins when both sides are exits.
        if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWEast))
        {
            arrow = RightOn;
        }
        if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWWest))
        {
            arrow = RightOn;
        }
        if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWNorth))
        {
            arrow = RightOn;
        }
        if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWSouth))
        {
            arrow = RightOn;
        }
        // Pairs turning the other way; the LeftOn group after this one overrides it when both
        // third sides are exits.
        if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWSouth))
        {
            arrow = LeftOff;
        }
        if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWNorth))
        {
            arrow = LeftOff;
        }
        if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWEast))
        {
            arrow = LeftOff;
        }
        if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWWest))
        {
            arrow = LeftOff;
        }

        if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWWest)) 
        {
            arrow = LeftOn;
        }
        if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWEast))
        {
            arrow = LeftOn;
        }
        if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWSouth))
        {
            arrow = LeftOn;
        }
        if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWNorth))
        {
            arrow = LeftOn;
        }
        // Straight passes: North to South with West open gives StraightR, with East open
        // StraightL; the StraightL group comes last and wins if both are open.
        if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWWest))
        {
            arrow = StraightR;
        }
        if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWSouth))
        {
            arrow = StraightR;
        }
        if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWEast))
        {
            arrow = StraightR;
        }
        if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWNorth))
        {
            arrow = StraightR;
        }

        if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWEast)) 
        {
            arrow = StraightL;
        }
        if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWNorth))
        {
            arrow = StraightL;
        }
        if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWWest))
        {
            arrow = StraightL;
        }
        if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWSouth))
        {
            arrow = StraightL;
        }

        // With no match nothing changes, and any arrow already shown stays visible.
        if (arrow != null) 
        {
            // The previous arrow is hidden first; if it is the same object as arrow, the next line
            // turns it back on.
            if(_activeDirectionArrow !=null) _activeDirectionArrow.SetActive(false);
            arrow.SetActive(true);
            _activeDirectionArrow = arrow;
        }
    }
	
}
