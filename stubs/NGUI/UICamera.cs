// Stand-in for NGUI 3.x: UICamera's static state. The host delivers events through Notify, which records presses.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public static RaycastHit lastHit;
	static readonly List<GameObject> mPressed = new List<GameObject>();

	public static bool IsPressed(GameObject go) { return go != null && mPressed.Contains(go); }

	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null) return;
		if (funcName == "OnPress")
		{
			mPressed.Remove(go);
			if ((bool)obj) mPressed.Add(go);
		}
		go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}
}
