/*
 * Shows a localized hint while a UI element is pressed. On pointer down it looks up the text under
 * the "explanations/" prefix and opens an info popup at the press position. On pointer up it
 * closes that popup.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InfoPopup : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IEventSystemHandler
{
	[SerializeField]
	private string hintKey;
	private UIPanel hintPopup;
	
	public string HintKey
	{
		get
		{
			return this.hintKey;
		}
		set
		{
			this.hintKey = value;
		}
	}
	
	public void OnPointerDown(PointerEventData eventData)
	{
		string text = I2.Loc.ScriptLocalization.Get(string.Format("explanations/{0}", this.hintKey));
		// An empty or missing translation opens no popup and only logs a warning.
		if (!string.IsNullOrEmpty(text))
		{
			this.hintPopup = UIManager.Show(WindowType.PopupInfo, new object[]
			{
				eventData.position,
				text
			});
		}
		else
		{
			Debug.LogWarningFormat("No translation for key:{0}", new object[]
			{
				this.hintKey
			});
		}
	}
	
	public void OnPointerUp(PointerEventData eventData)
	{
		if (this.hintPopup != null)
		{
			UIManager.Close(this.hintPopup, CloseActionArgs.OK);
		}
	}
}
