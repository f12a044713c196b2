/*
 * A confirm or cancel dialog. Init takes the body text and button label from Data[0] and Data[1],
 * and Show activates it and plays the open sound. The confirm and close buttons close it through
 * UIManager with OK or Cancel, which runs the callback, plays the close sound and destroys the
 * object.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DialogPopupUI : UIPanel
{
	[SerializeField]
	TextMeshProUGUI contentText;

	[SerializeField]
	TextMeshProUGUI buttonText;

	[SerializeField]
	Button confirmButton;

	[SerializeField]
	protected Button closeButton;

	void Awake()
	{
		if (contentText == null ||
			confirmButton == null ||
			buttonText == null ||
			closeButton == null)
		{
			Debug.LogError("Malformed dialog structure");
		}
	}

	void OnEnable()
	{
		// Listeners are added on enable and removed on disable, so enabling again does not add a
		// second copy.
		confirmButton.onClick.AddListener(OnConfirmButtonClickListener);
		closeButton.onClick.AddListener(CloseButtonClickListener);
	}

	void OnDisable()
	{
		confirmButton.onClick.RemoveListener(OnConfirmButtonClickListener);
		closeButton.onClick.RemoveListener(CloseButtonClickListener);
	}

	void OnConfirmButtonClickListener()
	{
		UIManager.Close(this, CloseActionArgs.OK);
	}

	void CloseButtonClickListener()
	{
		UIManager.Close(this, CloseActionArgs.Cancel);
	}

	void SetData(string content, string buttonText)
	{
		// A null argument, including a Data entry that is not a string, keeps the text already on
		// the label.
		if (content != null)
		{
			contentText.text = content;
		}
		if (buttonText != null)
		{
			this.buttonText.text = buttonText;
		}
	}

	public override void Init()
	{
		if (Data.Length >= 2)
		{
			SetData(Data[0] as string, Data[1] as string);
		}
		else
		{
			Debug.LogError("Dialog popup does not have enough data");
		}
	}

	public override void Show()
	{
		gameObject.SetActive(true);

		// The sound plays at the camera's position, and only when MasterAudio has a live instance
		// and a main camera exists.
		if (DarkTonic.MasterAudio.MasterAudio.SafeInstance != null && Camera.main != null)
        	DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3(AudioParameters.PopupOpen,
        		Camera.main.transform.position);
    }

    public override void Close(CloseActionArgs args)
    {
        if (CloseCallback != null)
        {
            CloseCallback(args);
        }

        if (DarkTonic.MasterAudio.MasterAudio.SafeInstance != null && Camera.main != null)
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3(AudioParameters.PopupClose,
                Camera.main.transform.position);

        Destroy(gameObject);
    }
}
