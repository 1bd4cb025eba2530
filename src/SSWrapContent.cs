using UnityEngine;

/// <summary>
/// A wrap content that allows to re draw all items
/// </summary>
public class SSWrapContent : UIWrapContent {

    public void RedrawAll()
    {
        // Every child is passed through UpdateItem so its content is drawn again.
        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform t = transform.GetChild(i);
            UpdateItem(t, 0);
        }
    }
}
