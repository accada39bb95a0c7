/*
 * Restarts the attached UITweener from its beginning each time the object is enabled.
 */
using UnityEngine;

public class TweenOnEnable : MonoBehaviour
{

	private UITweener SelfTween;

	private void Awake ()
	{
		SelfTween = GetComponent<UITweener>();
	}

	private void OnEnable () 
	{
		SelfTween.ResetToBeginning();
		SelfTween.PlayForward();
	}
}
