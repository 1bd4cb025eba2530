// Stand-in for NGUI 3.x: UIPanel. Keeps alpha and clipping values over a fixed view size; nothing is drawn or clipped.
using UnityEngine;

public class UIPanel : UIRect
{
	public delegate void OnClippingMoved(UIPanel panel);

	public OnClippingMoved onClipMove;

	[SerializeField] float mAlpha = 1f;
	[SerializeField] Vector2 mClipOffset;
	[SerializeField] Vector2 mClipSoftness = new Vector2(4f, 4f);
	[SerializeField] Vector2 mViewSize = new Vector2(1280f, 720f);

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public Vector2 clipSoftness { get { return mClipSoftness; } set { mClipSoftness = value; } }

	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set
		{
			if (Mathf.Abs(mClipOffset.x - value.x) <= 0.001f && Mathf.Abs(mClipOffset.y - value.y) <= 0.001f) return;
			mClipOffset = value;
			if (onClipMove != null) onClipMove(this);
		}
	}

	public Vector2 GetViewSize() { return mViewSize; }

	public Vector3[] localCorners
	{
		get
		{
			float x0 = mClipOffset.x - 0.5f * mViewSize.x, y0 = mClipOffset.y - 0.5f * mViewSize.y;
			float x1 = x0 + mViewSize.x, y1 = y0 + mViewSize.y;
			return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
		}
	}

	public Vector3[] worldCorners
	{
		get
		{
			Vector3[] c = localCorners;
			for (int i = 0; i < 4; i++) c[i] = transform.TransformPoint(c[i]);
			return c;
		}
	}

	/// <summary>
	/// This stub checks only whether the widget is active. NGUI's IsVisible tests the widget's
	/// corners against the clipped area of this panel and its parent panels.
	/// </summary>
	public bool IsVisible(UIWidget w) { return w != null && w.gameObject.activeInHierarchy; }
}
