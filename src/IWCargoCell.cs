/*
 * Cell with separate entry and exit turn arrows. Each arrow is chosen by comparing a direction
 * with the configured TurnRightEntry or TurnRightExit. All four arrows are hidden on enable, and
 * the general arrow logic stays with the base class.
 */
using UnityEngine;

public class IWCargoCell : IWCell {

    public IWDirection TurnRightEntry;
    public IWDirection TurnRightExit;

    public GameObject EnterTurnRight;
    public GameObject EnterTurnLeft;

    public GameObject ExitTurnRight;
    public GameObject ExitTurnLeft;
    
    public override void HideDirectionArrow() {
        base.HideDirectionArrow();
    }

    private void OnEnable() {
        ResetDirectionArrows();
    }
    
    public void ResetDirectionArrows() {
        if(EnterTurnLeft!=null) EnterTurnLeft.SetActive(false);
        if(EnterTurnRight!=null) EnterTurnRight.SetActive(false);
        if(ExitTurnLeft!=null) ExitTurnLeft.SetActive(false);
        if(ExitTurnRight!=null) ExitTurnRight.SetActive(false);
    }

    /// <summary>
    /// Shows the right arrow on a match and the left one for any other direction. It never hides
    /// the opposite arrow, so only ResetDirectionArrows clears a previous choice. Unassigned arrows
    /// are skipped.
    /// </summary>
    public void ShowCargoEntryDirection(IWDirection entry) {
        if(TurnRightEntry == entry) {
            if(EnterTurnRight!=null) EnterTurnRight.SetActive(true);
        }
        else {
            if(EnterTurnLeft!=null) EnterTurnLeft.SetActive(true);
        }
    }

    public void ShowCargoExitDirection(IWDirection exit) {
        if(TurnRightExit == exit) {
            if(ExitTurnRight!=null) ExitTurnRight.SetActive(true);
        }
        else {
            if(ExitTurnLeft!=null) ExitTurnLeft.SetActive(true);
        }
    }

    public override void ShowDirectionArrow(IWDirection cellentry, IWDirection cellexit) {
        base.ShowDirectionArrow(cellentry, cellexit);
    }
}
