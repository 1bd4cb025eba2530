/*
 * Recycles a fixed set of child rows to show a longer vertical list inside an NGUI scroll view.
 * Start gathers and sorts the children, lays them out downward from _tableTop, wraps once and
 * hooks the panel's clip-move event so each scroll runs WrapContent again. WrapContent moves rows
 * that drift more than half the row span from the view centre to the other end, then reports them
 * through onInitializeItem with a data index taken from the row's y.
 */
using UnityEngine;
using System.Collections.Generic;

public class SSWrapTable : MonoBehaviour
{
	/// <summary>
	/// wrapIndex is the row's position in mChildren; realIndex is the data index computed from its
	/// y relative to _tableTop.
	/// </summary>
	public delegate void OnInitializeItem( GameObject go, int wrapIndex, int realIndex );

	/// <summary>
	/// Together with minIndex, an inclusive range: a row only wraps to a position whose real index
	/// falls inside it.
	/// </summary>
	public int maxIndex;
	public int minIndex;
	public OnInitializeItem onInitializeItem;
	private Transform mTrans;
	private UIPanel mPanel;
	private UIScrollView mScroll;
	private bool mHorizontal;
	/// <summary>
	/// Local y of the first row, set by ResetChildPositions; every real index is measured from it.
	/// </summary>
	private float _tableTop;
	
	/// <summary>
	/// Row spacing in local units, and the divisor in every real-index calculation.
	/// </summary>
	public int itemSize = 100;
	public bool cullContent = true;

	/// <summary>
	/// While true, WrapContent also reports rows that did not move, so each row gets a first
	/// callback; Start clears it after the first wrap.
	/// </summary>
	bool mFirstTime = true;
	/// <summary>
	/// Rows in layout order, filled only by the two sort methods, so children added later are
	/// ignored until one of them runs again.
	/// </summary>
	List<Transform> mChildren = new List<Transform>();

	protected bool CacheScrollView ()
	{
		mTrans = transform;
		mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
		mScroll = mPanel.GetComponent<UIScrollView>();
		// Without a UIScrollView, or with movement other than horizontal or vertical, this returns
		// false and the sort methods leave mChildren as it was.
		if (mScroll != null)
		{
			if (mScroll.movement == UIScrollView.Movement.Horizontal)
			{
				mHorizontal = true;
			}
			else if (mScroll.movement == UIScrollView.Movement.Vertical)
			{
				mHorizontal = false;
			}
			else
			{
				return false;
			}
			return true;
		}
		return false;
	}

	protected int CalculateRealIndex (float y)
	{
		// Rows sit below _tableTop, so the offset is negative: itemSize 100, _tableTop 280 and y
		// -20 give -3, index 3.
		return Mathf.Abs( Mathf.RoundToInt( ( y - _tableTop) / itemSize ));
	}
	
	protected int CalculateRealIndex (Transform item)
	{
		return Mathf.Abs( Mathf.RoundToInt( ( item.localPosition.y - _tableTop) / itemSize ));
	}
	
	protected virtual void OnMove (UIPanel panel) { WrapContent(); }

	void OnValidate () { }

	/// <summary>
	/// Refresh the dynamic content.
	/// </summary>
	public void RefreshData ()
	{
		for (int i = 0, imax = mChildren.Count; i < imax; ++i)
		{
			Transform t = mChildren[i];
			UpdateItem(t, i);
		}
	}

	/// <summary>
	/// Move the panel back to the top and immediately reposition all children.
	/// </summary>
	public void Reset ()
	{
		Vector3 panelPos = mPanel.transform.localPosition;
		mPanel.transform.localPosition = new Vector3( panelPos.x, 0f, panelPos.z );
		mPanel.clipOffset = new Vector2(mPanel.clipOffset.x, 0f);
		ResetChildPositions();
		WrapContent();
	}

	/// <summary>
	/// Immediately reposition all children.
	/// </summary>

	void ResetChildPositions ()
	{
		// Half the view height minus the clip softness: height 600 and softness 20 put the first
		// row at 280 and the third at 80.
		_tableTop = mPanel.GetViewSize().y / 2f - mPanel.clipSoftness.y;
		for (int i = 0, imax = mChildren.Count; i < imax; ++i)
		{
			Transform t = mChildren[i];
			t.localPosition = new Vector3(0f, _tableTop - i * itemSize, 0f);
		}
	}

	public void ScrollToIndex( int myidx )
	{
		Vector2 viewSize = mPanel.GetViewSize();
		int visibleCount = Mathf.RoundToInt(viewSize.y / itemSize);
		Vector3 panelPos = mPanel.transform.localPosition;
		if( myidx < visibleCount ) {
			Reset();
		} else {
			// With itemSize 100, view height 600, softness 20 and index 10, pos is 680; the first
			// row lands at -680, whose real index rounds from -9.6 to 10.
			float pos = myidx * itemSize - mPanel.GetViewSize().y / 2f - mPanel.clipSoftness.y;
			mPanel.transform.localPosition = new Vector3( panelPos.x, pos, panelPos.z );
			mPanel.clipOffset = new Vector2( mPanel.clipOffset.x, -pos );
			for (int i = 0, imax = mChildren.Count; i < imax; ++i)
			{
				Transform t = mChildren[i];
				t.localPosition = new Vector3(0f, -pos - i * itemSize, 0f);
			}
			WrapContent();
		}
	}

	/// <summary>
	/// Sort the list alphabetically.
	/// </summary>

	[ContextMenu("Sort Alphabetically")]
	public void SortAlphabetically ()
	{
		if (CacheScrollView())
		{
			mChildren.Clear();
			for (int i = 0; i < mTrans.childCount; ++i) mChildren.Add(mTrans.GetChild(i));
			mChildren.Sort(UIGrid.SortByName);
			ResetChildPositions();
		}
	}

	/// <summary>
	/// Sort the list based on the scroll movement.
	/// </summary>

	[ContextMenu("Sort Based on Scroll Movement")]
	public void SortBasedOnScrollMovement ()
	{
		if (CacheScrollView())
		{
			mChildren.Clear();
			for (int i = 0; i < mTrans.childCount; ++i) mChildren.Add(mTrans.GetChild(i));
			if (mHorizontal) mChildren.Sort(UIGrid.SortHorizontal);
			else mChildren.Sort(UIGrid.SortVertical);
			ResetChildPositions();
		}
	}

	/// <summary>
	/// Cache the scroll view and perform the initial setup.
	/// </summary>

	protected virtual void Start ()
	{
		SortBasedOnScrollMovement();
		WrapContent();
		if (mScroll != null) 
		{
			mScroll.GetComponent<UIPanel>().onClipMove = OnMove;
		}
		mFirstTime = false;
	}

	/// <summary>
	/// Notify the listener that an item has to be initialized.
	/// </summary>

	protected virtual void UpdateItem( Transform item, int index )
	{
		if( onInitializeItem != null ) {
			int idx = Mathf.Abs( Mathf.RoundToInt( ( item.localPosition.y - _tableTop ) / itemSize ) );
			onInitializeItem( item.gameObject, index, idx );
		}
	}

	/// <summary>
	/// Wrap all content, repositioning all children as needed.
	/// </summary>

	public void WrapContent ()
	{
		// Half the total row span: 5 rows of 100 give 250, so a row more than 250 from the centre
		// jumps 500 to the other end.
		float extents = itemSize * mChildren.Count * 0.5f;
		Vector3[] corners = mPanel.worldCorners;
		
		for (int i = 0; i < 4; ++i)
		{
			Vector3 v = corners[i];
			// The panel corners are put into this table's local space so they compare directly
			// with the rows' localPosition.
			v = mTrans.InverseTransformPoint(v);
			corners[i] = v;
		}

		Vector3 center = Vector3.Lerp(corners[0], corners[2], 0.5f);
		// Cleared when any row is refused a wrap; the last line then turns on restrictWithinPanel
		// on the scroll view.
		bool allWithinRange = true;
		float ext2 = extents * 2f;
		float bottomEdge = corners[0].y - itemSize;
		float topEdge = corners[2].y + itemSize;

		// Wrap all the way until the content is within the scroll bounds
		for (int i = 0, imax = mChildren.Count; i < imax; ++i)
		{
			Transform t = mChildren[i];
			
			float distance = t.localPosition.y - center.y;
			
			if (distance < -extents)
			{
				Vector3 pos = t.localPosition;
				pos.y += ext2;
				distance = pos.y - center.y;
				int realIndex = CalculateRealIndex( pos.y );
				float hitPos = pos.y - itemSize/2;
	
				// The jump is refused if the new index leaves the min/max range or the row would
				// sit above the first row; the row then stays where it is.
				if( realIndex <= maxIndex && realIndex >= minIndex && hitPos <= _tableTop ) {
					t.localPosition = pos;
					UpdateItem(t, i);
					// Renaming rows to their real index changes the order SortAlphabetically later
					// produces.
					t.name = realIndex.ToString();
				} else {
					allWithinRange = false;
				}
			}
			else if (distance > extents)
			{
				Vector3 pos = t.localPosition;
				pos.y -= ext2;
				distance = pos.y - center.y;
				int realIndex = CalculateRealIndex( pos.y );
				float hitPos = pos.y - itemSize/2;

				if( realIndex <= maxIndex && realIndex >= minIndex && hitPos <= _tableTop ) {
					t.localPosition = pos;
					UpdateItem(t, i);
					t.name = realIndex.ToString();
				} else {
					allWithinRange = false;
				}
			}
			else if (mFirstTime) UpdateItem(t, i);

			if (cullContent)
			{
				distance += mPanel.clipOffset.y - mTrans.localPosition.y;
				// Rows currently pressed are not toggled, so a row under a touch keeps its active
				// state.
				if ( !UICamera.IsPressed(t.gameObject) )
				{
					bool vis = (distance > bottomEdge) && (distance < topEdge);
					NGUITools.SetActive(t.gameObject, vis, false);
				}
			}
		}
			
		// Restrict the scroll bounds to be within the wrapped content's bounds
		mScroll.restrictWithinPanel = !allWithinRange;
	}
}
