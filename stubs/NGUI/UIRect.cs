// Stand-in for NGUI 3.x: UIRect, the base of widgets and panels. Alpha cascades through parent rects; anchors are plain.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public GameObject cachedGameObject { get { return gameObject; } }
	public Transform cachedTransform { get { return transform; } }

	public UIRect parent
	{
		get
		{
			Transform p = transform.parent;
			return p != null ? NGUITools.FindInParents<UIRect>(p.gameObject) : null;
		}
	}

	public abstract float alpha { get; set; }

	public float finalAlpha
	{
		get
		{
			UIRect p = parent;
			return p != null ? alpha * p.finalAlpha : alpha;
		}
	}

	public void UpdateAnchors() { }
}
