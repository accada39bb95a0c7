// Stand-in for the NGUI UI plugin: UITweener runs a factor 0..1 over its duration; TweenColor tints its widget with it.
using UnityEngine;

public class UITweener : MonoBehaviour
{
	public enum Style { Once, Loop, PingPong }

	public Style style = Style.Once;
	public float duration = 1f;
	public bool ignoreTimeScale = true;
	public float tweenFactor;

	float mDirection = 1f;

	public void PlayForward ()
	{
		mDirection = 1f;
		enabled = true;
	}

	public void ResetToBeginning ()
	{
		tweenFactor = mDirection < 0 ? 1f : 0f;
		OnUpdate(tweenFactor);
	}

	void Update ()
	{
		float Delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		tweenFactor += mDirection * Delta / Mathf.Max(duration, 0.0001f);

		if (style == Style.Loop && tweenFactor > 1f)
		{
			tweenFactor -= Mathf.FloorToInt(tweenFactor);
		}
		else if (style == Style.PingPong && (tweenFactor > 1f || tweenFactor < 0f))
		{
			tweenFactor = tweenFactor > 1f ? 2f - tweenFactor : -tweenFactor;
			mDirection = -mDirection;
		}

		tweenFactor = Mathf.Clamp01(tweenFactor);
		// The factor reaches OnUpdate unchanged here. NGUI's UITweener first passes it through its
		// easing method and animation curve.
		OnUpdate(tweenFactor);

		if (style == Style.Once && (tweenFactor == 1f || tweenFactor == 0f))
		{
			enabled = false;
		}
	}

	protected virtual void OnUpdate (float Factor)
	{
	}
}

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	protected override void OnUpdate (float Factor)
	{
		UIWidget Widget = GetComponent<UIWidget>();
		if (Widget != null)
		{
			Widget.color = Color.Lerp(from, to, Factor);
		}
	}
}
