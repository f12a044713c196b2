/*
 * A speech-bubble popup with a portrait and a message. Init places it at the position passed in
 * Data[0] and pulls it back inside the UI root rect, Show picks the portrait and message from the
 * index in Data[1], and a button click closes it through UIManager, which runs the close callback
 * and destroys the object.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CharacterDialogPopupUI : UIPanel
{
	public Button button;

	public MultiSpriteImage faceSprite;

	public TextMeshProUGUI message;
	void Awake()
	{
		if (faceSprite == null)
		{
			Debug.LogError("No faceSprite assigned!");
		}
	}

	void OnEnable()
	{
		button.onClick.AddListener(OnButtonClickListener);
	}

	void OnDisable()
	{
		button.onClick.RemoveListener(OnButtonClickListener);
	}

	public override void Init()
	{
		RectTransform rt = GetComponent<RectTransform>();
		if (!rt)
			return;
		Vector2 position = (Vector2)Data[0];
		rt.anchoredPosition = position;
		Vector3 localPosition = rt.localPosition;
		RectTransform parent = UIManager.RectTrasform;
		// Ensure that still on screen
		Vector3 min = parent.rect.min - rt.rect.min;
		Vector3 max = parent.rect.max - rt.rect.max;
		localPosition.x = Mathf.Clamp(rt.localPosition.x, min.x, max.x);
		localPosition.y = Mathf.Clamp(rt.localPosition.y, min.y, max.y);
		rt.localPosition = localPosition;
	}

	public override void Show()
	{
		int portrait = (int)Data[1];
		faceSprite.SelectedSprite = portrait;
		string msg = string.Empty;
		// An index above 2 leaves the message empty.
		if (portrait <= 0)
			msg = I2.Loc.ScriptLocalization.phrases.death_puhekupla_01;
		else if (portrait == 1)
			msg = I2.Loc.ScriptLocalization.phrases.death_puhekupla_02;
		else if (portrait == 2)
			msg = I2.Loc.ScriptLocalization.phrases.death_puhekupla_03;
		message.text = msg;
	}

	void OnButtonClickListener()
	{
		UIManager.Close(this);
	}

	public override void Close(CloseActionArgs args)
	{
		if (CloseCallback != null)
		{
			CloseCallback(args);
		}
		Destroy(gameObject);
	}
}
