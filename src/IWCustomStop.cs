/*
 * A stop asset whose single flag, OppositeSide, is saved as a one-element list of 1 or 0 and
 * restored from that list.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IWCustomStop : IWAsset
{
	public bool OppositeSide;

	public override object SerializeCustom()
	{
		List<int> l = new List<int>();
		l.Add(OppositeSide ? 1 : 0);
		return l;
	}

	public override void DeSerializeCustom(object custom)
	{
		IList l = custom as IList;
		// A null or non-list value leaves OppositeSide unchanged.
		if (l != null)
		{
			OppositeSide = Convert.ToInt32(l[0]) != 0;
		}
	}
}
