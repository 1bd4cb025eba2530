// Stand-in for NGUI 3.x: UIWidget, UILabel, UISprite and UITexture. They keep their colour, text, sprite and texture;
// nothing is drawn. Widgets are centre-pivoted with NGUI's default size.
using UnityEngine;

public class UIWidget : UIRect
{
	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;

	public Color color { get { return mColor; } set { mColor = value; } }
	public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public Vector3 worldCenter { get { return transform.position; } }
	public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }
}

public class UILabel : UIWidget
{
	[SerializeField] string mText = "";
	[SerializeField] int mFontSize = 16;

	public string text { get { return mText; } set { mText = value ?? ""; } }
	public int fontSize { get { return mFontSize; } set { mFontSize = value; } }
}

public class UISprite : UIWidget
{
	[SerializeField] string mSpriteName;

	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
}

public class UITexture : UIWidget
{
	[SerializeField] Texture mTexture;

	public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
}
