/*
 * Describes one wheel set for sale and maps its ownership onto LocalPlayer's item list, fetching
 * the LocalPlayer instance lazily.
 */
using System;
using UnityEngine;

public class WheelProperties : MonoBehaviour
{
	public Int32 ID = -1;
	public String Name;
	public String IAPId;
	public Int32 Price;
	public Mesh FrontMesh;
	public Mesh RearMesh;
	public Material SecondMaterial;
	public Int32 UnlockValue;

	public Boolean Owned
	{
		get
		{
			if (_local == null)
				_local = LocalPlayer.Instance();

			// ID 0 always counts as owned; the setter changes ownership only for IDs above 0.
			return (ID == 0) || _local.IsItem(ID);
		}
		set
		{
			if (_local == null)
				_local = LocalPlayer.Instance();
		
			if (ID > 0)
			{
				if (value)
					_local.AddItem(ID);
				else
					_local.RemoveItem(ID);
			}
		}
	}

	private LocalPlayer _local;
}
