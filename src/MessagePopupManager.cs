using UnityEngine;

/// <summary>
/// A popup with a title and a body; its close button calls Close.
/// </summary>
public class MessagePopupManager : MonoBehaviour
{
	public static MessagePopupManager Instance;

	public GameObject PopupContainer;
	public UILabel TitleLabel;
	public UILabel BodyLabel;

	void Awake()
	{
		Instance = Instance == null ? this : Instance;
	}

	public void ShowMessage(string Title, string Body)
	{
		TitleLabel.text = Title;
		BodyLabel.text = Body;
		PopupContainer.SetActive(true);
	}

	public void Close()
	{
		PopupContainer.SetActive(false);
	}
}
