/*
 * A cell with four optional arrow objects for the turns into and out of a fuel station. OnEnable
 * hides all of them, and each Show method then switches on one arrow, chosen by whether the given
 * direction equals RightTurnEntry. The two overrides only forward to the base class.
 */
using UnityEngine;

public class IWFuelStationCell : IWCell
{
	public IWDirection RightTurnEntry;
	
	public GameObject EnterRightArrow;
	public GameObject EnterLeftArrow;
	public GameObject ExitRightArrow;
	public GameObject ExitLeftArrow;

	public override void HideDirectionArrow()
	{
		base.HideDirectionArrow();
	}
	
	public void ShowFuelEntryDirection(IWDirection entry)
	{
		// Entering from the RightTurnEntry side shows the right-turn arrow; any other direction
		// shows the left one.
		if (RightTurnEntry == entry)
		{
			if (EnterRightArrow != null)
			{
				EnterRightArrow.SetActive(true);
			}
		}
		else
		{
			if (EnterLeftArrow != null)
			{
				EnterLeftArrow.SetActive(true);
			}
		}
	}
	
	public void ShowFuelExitDirection(IWDirection exit)
	{
		// A matching exit swaps sides, so it shows the left arrow; any other exit shows the right
		// one.
		if (RightTurnEntry == exit) // road from fuel exits onto same road
		{
			if (ExitLeftArrow != null)
			{
				ExitLeftArrow.SetActive(true);
			}
		}
		else
		{
			if (ExitRightArrow != null)
			{
				ExitRightArrow.SetActive(true);
			}
		}
	}

	public override void ShowDirectionArrow(IWDirection cellentry, IWDirection cellexit)
	{
		base.ShowDirectionArrow(cellentry, cellexit);
	}

	void OnEnable()
	{
		// The Show methods never hide what they switch on, so each enable starts from no visible
		// arrows.
		ResetDirectionArrows();
	}
	
	public void ResetDirectionArrows()
	{
		// Each arrow may be unassigned, and a null one is skipped.
		if (EnterRightArrow != null)
		{
			EnterRightArrow.SetActive(false);
		}
		
		if (EnterLeftArrow != null)
		{
			EnterLeftArrow.SetActive(false);
		}
		
		if (ExitRightArrow != null)
		{
			ExitRightArrow.SetActive(false);
		}
		
		if (ExitLeftArrow != null)
		{
			ExitLeftArrow.SetActive(false);
		}
	}
}
