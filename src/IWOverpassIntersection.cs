/*
 * Picks which of six arrow objects an overpass cell shows for a route, based on the entry side,
 * the exit side and which remaining side is also an exit. Each group of four checks covers one
 * pattern for all four entry sides. The checks are not exclusive, so a later match overrides an
 * earlier one. Combinations not listed leave the current arrow unchanged.
 */
using UnityEngine;

public class IWOverpassIntersection : IWCell
{
    public GameObject ArrowRightOff;
    public GameObject ArrowRightOn;
    public GameObject ArrowLeftOn;
    public GameObject ArrowLeftOff;
    public GameObject ArrowStraightL;
    public GameObject ArrowStraightR;

    /// <summary>
    /// Replaces the cell's arrow choice entirely; all twenty-four checks are evaluated in order.
    /// </summary>
    public override void ShowDirectionArrow(IWDirection cellentry, IWDirection cellexit)
    {
        // determine direction arrow
        GameObject dir = null;
        
        // Example: entering east and leaving south picks ArrowLeftOn when north is an exit and
        // ArrowLeftOff when west is; if both are exits, the later ArrowLeftOff check wins.
        if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWNorth))
            dir = ArrowLeftOn;
        if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWSouth))
            dir = ArrowLeftOn;
        if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWWest))
            dir = ArrowLeftOn;
        if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWEast))
            dir = ArrowLeftOn;

        if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWWest))
            dir = ArrowLeftOff;
        if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWEast))
            dir = ArrowLeftOff;
        if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWSouth))
            dir = ArrowLeftOff;
        if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWNorth))
            dir = ArrowLeftOff;

        // Entering east and leaving north picks ArrowRightOn when south is an exit and
        // ArrowRightOff when west is; again the Off check comes later and wins when both are
        // exits.
        if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWSouth))
            dir = ArrowRightOn;
        if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWNorth))
            dir = ArrowRightOn;
        if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWEast))
            dir = ArrowRightOn;
        if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWWest))
            dir = ArrowRightOn;

        if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWWest))
            dir = ArrowRightOff;
        if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWEast))
            dir = ArrowRightOff;
        if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWSouth))
            dir = ArrowRightOff;
        if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWNorth))
            dir = ArrowRightOff;
        
        // For straight routes, entering south and leaving north picks ArrowStraightR when east is
        // an exit and ArrowStraightL when west is; if both are exits, ArrowStraightL wins.
        if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWEast))
            dir = ArrowStraightR;
        if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWNorth))
            dir = ArrowStraightR;
        if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWWest))
            dir = ArrowStraightR;
        if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWSouth))
            dir = ArrowStraightR;
                
        if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWWest))
            dir = ArrowStraightL;
        if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWSouth))
            dir = ArrowStraightL;
        if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWEast))
            dir = ArrowStraightL;
        if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWNorth))
            dir = ArrowStraightL;

        // Only the previously shown arrow is hidden before the new one is activated; with no
        // match, nothing changes and base.ShowDirectionArrow is not called.
        if (dir != null) {
            if (_activeDirectionArrow != null) _activeDirectionArrow.SetActive(false);
            dir.SetActive(true);
            _activeDirectionArrow = dir;
        }
    }
}
