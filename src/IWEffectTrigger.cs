/*
 * A trigger asset that turns effect EffectNumber on or off through IWEffectManager when a collider
 * tagged "IWTrigger" enters. Both settings are saved as a two-element list.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IWEffectTrigger : IWAsset 
{
	public bool ActivateEffect = true;

	public int EffectNumber;

	public override object SerializeCustom()
	{
		List<int> l = new List<int>();
		l.Add(ActivateEffect ? 1 : 0); // Activate
		l.Add(EffectNumber);
		return l;
	}

	public override void DeSerializeCustom(object custom)
	{
		IList l = custom as IList;
		// Any positive first element means activate, and the list must hold at least two items.
		ActivateEffect = Convert.ToInt32(l[0]) > 0;
		EffectNumber = Convert.ToInt32(l[1]);
	}

	void OnTriggerEnter(Collider other)
	{
		IWEffectManager efm = IWEffectManager.Instance;
		// Does nothing until some IWEffectManager has run Awake.
		if (efm != null)
		{
			if (other.tag == "IWTrigger")
			{
				efm.ActivateEffect(EffectNumber, ActivateEffect);
			}
		}
	}
}
