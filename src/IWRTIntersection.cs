/*
 * Chooses the direction arrow for this intersection type. Straight routes and four of the turns
 * use the cell's default arrow, and the other four turns pick ArrowOn or ArrowOff based on which
 * third side is an exit.
 */
using UnityEngine;

public class IWRTIntersection : IWCell
{
    public GameObject ArrowOn;
    public GameObject ArrowOff;

    public override void ShowDirectionArrow(IWDirection cellentry, IWDirection cellexit)
    {
        // Opposite entry and exit sides mean the route goes straight through.
        if (cellentry == IWManager.GetOppositeDirection(cellexit)) {
            base.ShowDirectionArrow(cellentry, cellexit);
        }
        else if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWEast) {
            // These four turns, north to east, south to west, west to north and east to south, use
            // the base behaviour just like straight routes.
            base.ShowDirectionArrow(cellentry, cellexit);
        }
        else if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWWest) {
            base.ShowDirectionArrow(cellentry, cellexit);
        }
        else if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWNorth) {
            base.ShowDirectionArrow(cellentry, cellexit);
        }
        else if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWSouth) {
            base.ShowDirectionArrow(cellentry, cellexit);
        }
        else {
            // determine direction arrow
            GameObject dir = null;
            
            // Entering south and leaving east picks ArrowOff when north is an exit and ArrowOn
            // when west is; the later ArrowOn check wins when both are exits.
            if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWNorth))
                dir = ArrowOff;
            if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWSouth))
                dir = ArrowOff;
            if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWEast))
                dir = ArrowOff;
            if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWWest))
                dir = ArrowOff;

            if (cellentry == IWDirection.IWSouth && cellexit == IWDirection.IWEast && IsExit(IWDirection.IWWest))
                dir = ArrowOn;
            if (cellentry == IWDirection.IWNorth && cellexit == IWDirection.IWWest && IsExit(IWDirection.IWEast))
                dir = ArrowOn;
            if (cellentry == IWDirection.IWWest && cellexit == IWDirection.IWSouth && IsExit(IWDirection.IWNorth))
                dir = ArrowOn;
            if (cellentry == IWDirection.IWEast && cellexit == IWDirection.IWNorth && IsExit(IWDirection.IWSouth))
                dir = ArrowOn;

            // If neither third side is an exit, dir stays null and the shown arrow is left as it
            // was.
            if (dir != null) {
                if (_activeDirectionArrow != null) _activeDirectionArrow.SetActive(false);
                dir.SetActive(true);
                _activeDirectionArrow = dir;
            }
        }
    }
}
