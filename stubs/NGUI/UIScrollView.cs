// Stand-in for NGUI 3.x: UIScrollView, UICenterOnChild, UICenterOnClick, SpringPanel and UIWrapContent. Plain: centring
// moves the panel at once (no spring) and then runs onFinished; nothing is dragged or clipped.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted, Custom }

	public Movement movement = Movement.Horizontal;
	public bool restrictWithinPanel = true;

	public void ResetPosition()
	{
		UIPanel panel = GetComponent<UIPanel>();
		if (panel == null) return;
		Vector2 co = panel.clipOffset;
		// NGUI's ResetPosition moves the content back to its start, as set by contentPivot and the
		// content bounds. This stub only cancels the panel's clip offset.
		transform.localPosition += new Vector3(co.x, co.y, 0f);
		panel.clipOffset = Vector2.zero;
	}
}

public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();
}

public class UICenterOnChild : MonoBehaviour
{
	public SpringPanel.OnFinished onFinished;
	GameObject mCenteredObject;

	public GameObject centeredObject { get { return mCenteredObject; } }

	public void CenterOn(Transform target)
	{
		UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
		UIPanel panel = sv != null ? sv.GetComponent<UIPanel>() : null;
		if (panel == null) return;
		if (target == null) { mCenteredObject = null; return; }
		mCenteredObject = target.gameObject;
		Transform pt = panel.cachedTransform;
		Vector3[] corners = panel.worldCorners;
		Vector3 offset = pt.InverseTransformPoint(target.position) - pt.InverseTransformPoint((corners[0] + corners[2]) * 0.5f);
		if (sv.movement == UIScrollView.Movement.Horizontal) offset.y = 0f;
		else if (sv.movement == UIScrollView.Movement.Vertical) offset.x = 0f;
		offset.z = 0f;
		pt.localPosition -= offset;
		panel.clipOffset = new Vector2(panel.clipOffset.x + offset.x, panel.clipOffset.y + offset.y);
		if (onFinished != null) onFinished();
	}
}

public class UICenterOnClick : MonoBehaviour
{
	void OnClick()
	{
		UICenterOnChild center = NGUITools.FindInParents<UICenterOnChild>(gameObject);
		// If no UICenterOnChild is found above this object, nothing happens here. NGUI instead
		// springs the enclosing clipped panel so that this object is centred.
		if (center != null && center.enabled) center.CenterOn(transform);
	}
}

public class UIWrapContent : MonoBehaviour
{
	protected virtual void UpdateItem(Transform item, int index) { }
}
