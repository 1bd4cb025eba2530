// Stand-in for NGUI 3.x: UIToggle. Keeps its state, switches off the others of its group and fires onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	static List<UIToggle> list = new List<UIToggle>();
	public static UIToggle current;

	public int group = 0;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] bool mIsActive;

	public bool value
	{
		get { return mIsActive; }
		set { if (group == 0 || value) Set(value); }
	}

	void OnEnable() { list.Add(this); }
	void OnDisable() { list.Remove(this); }
	void OnClick() { value = !value; }

	void Set(bool state)
	{
		if (mIsActive == state) return;
		if (group != 0 && state)
			foreach (UIToggle tog in list.ToArray())
				if (tog != null && tog != this && tog.group == group) tog.Set(false);
		mIsActive = state;
		if (current != null) return;
		current = this;
		EventDelegate.Execute(onChange);
		current = null;
	}
}
