// Stand-in for NGUI 3.x: UIButtonColor, UIButton and UIEventListener. Clicks, presses and drags arrive as the messages
// UICamera would send; colours and sprites are kept, not drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	[SerializeField] protected Color mDefaultColor = Color.white;

	public Color defaultColor { get { return mDefaultColor; } set { mDefaultColor = value; } }
	public virtual bool isEnabled { get { return enabled; } set { enabled = value; } }

	/// <summary>
	/// The body is empty in this stub. NGUI's version sets the button's target colour for its
	/// current state.
	/// </summary>
	public void UpdateColor(bool instant) { }
}

public class UIButton : UIButtonColor
{
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();
	[SerializeField] string mNormalSprite;

	public string normalSprite { get { return mNormalSprite; } set { mNormalSprite = value; } }

	public override bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider col = collider;
			// This stub counts a button with no collider as enabled. NGUI returns false unless it
			// finds an enabled Collider or Collider2D.
			return col == null || col.enabled;
		}
		set
		{
			Collider col = collider;
			if (col != null) col.enabled = value;
			else enabled = value;
		}
	}

	protected virtual void OnClick()
	{
		if (current != null || !isEnabled) return;
		current = this;
		EventDelegate.Execute(onClick);
		current = null;
	}
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);

	public VoidDelegate onClick;
	public BoolDelegate onPress;
	public VectorDelegate onDrag;

	void OnClick() { if (onClick != null) onClick(gameObject); }
	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
	void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}
