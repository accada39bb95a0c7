using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shows one message at a time: full for its duration, then fading out. A message that does not
/// interrupt waits until the one on screen is gone; the same text is not queued twice.
/// </summary>
public class IngameMessageManager : MonoBehaviour
{
	class Message
	{
		public string Text;
		public float Duration;
		public float FadeTime;
	}

	public static IngameMessageManager Instance;

	// Kept off this object, so hiding it does not stop Update.
	public GameObject MessageContainer;
	public UILabel MessageLabel;

	Message Current;
	float TimeShown;
	List<Message> Waiting = new List<Message>();

	void Awake()
	{
		Instance = Instance == null ? this : Instance;
	}

	public void ShowMessage(string Text, float Duration, float FadeTime, bool Interrupt)
	{
		Message NewMessage = new Message { Text = Text, Duration = Duration, FadeTime = FadeTime };

		if (Current != null && !Interrupt)
		{
			if (Current.Text != Text && !Waiting.Exists(m => m.Text == Text))
				Waiting.Add(NewMessage);
			return;
		}

		Show(NewMessage);
	}

	void Show(Message NewMessage)
	{
		Current = NewMessage;
		TimeShown = 0;
		MessageLabel.text = NewMessage.Text;
		MessageLabel.alpha = 1;
		MessageContainer.SetActive(true);
	}

	void Update()
	{
		if (Current == null)
			return;

		// Unscaled, so messages also run out while the game is paused.
		TimeShown += Time.unscaledDeltaTime;

		if (TimeShown > Current.Duration)
			MessageLabel.alpha = Current.FadeTime > 0 ? 1 - Mathf.Clamp01((TimeShown - Current.Duration) / Current.FadeTime) : 0;

		if (TimeShown >= Current.Duration + Current.FadeTime)
		{
			Current = null;
			MessageContainer.SetActive(false);

			if (Waiting.Count > 0)
			{
				Show(Waiting[0]);
				Waiting.RemoveAt(0);
			}
		}
	}
}
