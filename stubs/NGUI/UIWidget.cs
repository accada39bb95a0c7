// Stand-in for the NGUI UI plugin: widgets (UIWidget, UILabel, UISprite) and UIRoot, plain state the game's code runs on.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	[System.Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public float absolute;

		public void Set (float relative, float absolute)
		{
			this.relative = relative;
			this.absolute = absolute;
		}
	}

	public AnchorPoint rightAnchor = new AnchorPoint();
	public int width = 100;

	Color mColor = Color.white;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	// The left edge sits on the target's left edge, so the width follows the right anchor.
	public void ResetAndUpdateAnchors ()
	{
		UIWidget Target = rightAnchor.target != null ? rightAnchor.target.GetComponent<UIWidget>() : null;
		if (Target != null)
		{
			width = Mathf.RoundToInt(Target.width * rightAnchor.relative + rightAnchor.absolute);
		}
	}
}

public class UILabel : UIWidget
{
	public string text = "";
}

public class UISprite : UIWidget
{
	public string spriteName = "";
}

public class UIRoot : MonoBehaviour
{
}
