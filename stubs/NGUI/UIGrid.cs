// Stand-in for NGUI 3.x: UIGrid. Lays out its active children in one row of cells, unsorted (top-left pivot).
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f;

	public static int SortByName(Transform a, Transform b) { return string.Compare(a.name, b.name); }
	public static int SortHorizontal(Transform a, Transform b) { return a.localPosition.x.CompareTo(b.localPosition.x); }
	public static int SortVertical(Transform a, Transform b) { return b.localPosition.y.CompareTo(a.localPosition.y); }

	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		Transform myTrans = transform;
		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform t = myTrans.GetChild(i);
			// Inactive children are always left out here, with no hideInactive flag to keep them
			// as NGUI's grid has.
			if (t.gameObject.activeInHierarchy) list.Add(t);
		}
		return list;
	}

	public void Reposition()
	{
		int x = 0;
		foreach (Transform t in GetChildList())
			t.localPosition = new Vector3(cellWidth * x++, 0f, t.localPosition.z);
	}
}
