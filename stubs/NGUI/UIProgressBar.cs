// Stand-in for NGUI 3.x: UIProgressBar and UISlider. The value is kept in 0..1 and a change fires onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	public static UIProgressBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] protected float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mValue == val) return;
			mValue = val;
			if (current != null || !enabled || !gameObject.activeInHierarchy) return;
			current = this;
			EventDelegate.Execute(onChange);
			current = null;
		}
	}
}

public class UISlider : UIProgressBar { }
