/*
 * An intersection cell with one arrow object for each ordered pair of different directions, twelve
 * in all. ShowDirectionArrow looks up the arrow for the given entry and exit, hides the one shown
 * before, shows the new one and stores it in _activeDirectionArrow for the next call.
 */
using UnityEngine;

public class IWIntersection : IWCell
{
	/// <summary>
	/// Arrows are named entry-to-exit; for example, N2S is the arrow for entering from the north
	/// and leaving to the south.
	/// </summary>
	[SerializeField]
	[HideInInspector]
	public GameObject N2S;
	
	[SerializeField]
	[HideInInspector]
	public GameObject S2N;
	
	[SerializeField]
	[HideInInspector]
	public GameObject E2W;
	
	[SerializeField]
	[HideInInspector]
	public GameObject W2E;
	
	[SerializeField]
	[HideInInspector]
	public GameObject N2E;
	
	[SerializeField]
	[HideInInspector]
	public GameObject N2W;
	
	[SerializeField]
	[HideInInspector]
	public GameObject S2W;
	
	[SerializeField]
	[HideInInspector]
	public GameObject S2E;
	
	[SerializeField]
	[HideInInspector]
	public GameObject E2N;
	
	[SerializeField]
	[HideInInspector]
	public GameObject E2S;
	
	[SerializeField]
	[HideInInspector]
	public GameObject W2N;
	
	[SerializeField]
	[HideInInspector]
	public GameObject W2S;
	
	[HideInInspector]
	public bool ArrowsFoldout;

	public override void ShowDirectionArrow(IWDirection cellentry, IWDirection cellexit)
	{
		GameObject activeDir = null;

		// The entry and exit checks are independent, and a pair with the same entry and exit
		// matches none of them, leaving activeDir null.
		if (cellentry == IWDirection.IWNorth)
		{
			if (cellexit == IWDirection.IWSouth)
			{
				activeDir = N2S;
			}

			if (cellexit == IWDirection.IWWest)
			{
				activeDir = N2W;
			}
            
			if (cellexit == IWDirection.IWEast)
			{
				activeDir = N2E;
			}
		}

		if (cellentry == IWDirection.IWSouth)
		{
			if (cellexit == IWDirection.IWNorth)
			{
				activeDir = S2N;
			}
            
			if (cellexit == IWDirection.IWWest)
			{
				activeDir = S2W;
			}
            
			if (cellexit == IWDirection.IWEast)
			{
				activeDir = S2E;
			}
		}
            
		if (cellentry == IWDirection.IWEast)
		{
			if (cellexit == IWDirection.IWSouth)
			{
				activeDir = E2S;
			}
            
			if (cellexit == IWDirection.IWWest)
			{
				activeDir = E2W;
			}
            
			if (cellexit == IWDirection.IWNorth)
			{
				activeDir = E2N;
			}
		}

		if (cellentry == IWDirection.IWWest)
		{
			if (cellexit == IWDirection.IWSouth)
			{
				activeDir = W2S;
			}
            
			if (cellexit == IWDirection.IWNorth)
			{
				activeDir = W2N;
			}
            
			if (cellexit == IWDirection.IWEast)
			{
				activeDir = W2E;
			}
		}

		// When no arrow matches or the matching one is unassigned, the arrow shown before stays
		// visible; for example, East to East keeps the previous arrow.
		if (activeDir != null)
		{
			if (_activeDirectionArrow != null)
			{
				_activeDirectionArrow.SetActive(false);
			}
			
			activeDir.SetActive(true);
			
			_activeDirectionArrow = activeDir;
		}
	}
}
