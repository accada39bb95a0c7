// Stand-in for the NGUI UI plugin: UIProgressBar / UIScrollBar, a 0..1 value with change and drag-finished notices.
using UnityEngine;
using System.Collections.Generic;

public class UIProgressBar : MonoBehaviour
{
	public delegate void OnDragFinished ();

	public static UIProgressBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();
	public OnDragFinished onDragFinished;
	public UIWidget backgroundWidget;
	public UIWidget foregroundWidget;

	float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set { Set(value, true); }
	}

	public void Set (float Value, bool notify)
	{
		Value = Mathf.Clamp01(Value);
		if (mValue == Value)
		{
			return;
		}

		mValue = Value;
		if (notify)
		{
			UIProgressBar Before = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = Before;
		}
		ForceUpdate();
	}

	// The foreground fills the background up to the value.
	public void ForceUpdate ()
	{
		if (foregroundWidget != null)
		{
			foregroundWidget.rightAnchor.Set(mValue, 0);
			foregroundWidget.ResetAndUpdateAnchors();
		}
	}

	// NGUI sends these while the player drags the bar.
	void OnDrag (Vector2 Delta)
	{
		float Width = backgroundWidget != null ? backgroundWidget.width : 100f;
		Set(mValue + Delta.x / Mathf.Max(Width, 1f), true);
	}

	void OnDragEnd ()
	{
		if (onDragFinished != null)
		{
			onDragFinished();
		}
	}
}

public class UIScrollBar : UIProgressBar
{
}
