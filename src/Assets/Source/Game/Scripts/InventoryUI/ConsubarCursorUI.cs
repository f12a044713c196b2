/*
 * A single static cursor image. It follows the interaction position while shown, displays an
 * item's icon via Show and hides via Hide. The static members all go through Instance, so they
 * need an awake instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConsubarCursorUI : MonoBehaviour
{
	private static ConsubarCursorUI Instance;
	private Image image;
	
	public static bool IsVisible
	{
		get
		{
			return ConsubarCursorUI.Instance.image.enabled;
		}
	}
	
	public static Vector3 WorldPosition
	{
		get
		{
			return ConsubarCursorUI.Instance.image.transform.position;
		}
		set
		{
			ConsubarCursorUI.Instance.image.transform.position = value;
		}
	}
	
	private void Awake()
	{
		this.image = base.GetComponent<Image>();
		if (this.image == null)
		{
			Debug.LogError("No sprite component found!");
		}
		// The cursor starts hidden until Show gives it an icon.
		this.image.enabled = false;
		if (ConsubarCursorUI.Instance != null)
		{
			Debug.LogWarning("Can only have one inventory cursor instance!");
		}
		// The last instance to wake replaces any earlier one, after a warning.
		ConsubarCursorUI.Instance = this;
	}
	
	private void OnDestroy()
	{
		// Only the registered instance clears Instance, so destroying a replaced one leaves the
		// newer one in place.
		if (ConsubarCursorUI.Instance != this)
		{
			Debug.LogWarning("Trying to remove wrong cursor instance");
		}
		else
		{
			ConsubarCursorUI.Instance = null;
		}
	}
	
	private void Update()
	{
		// Visibility is the image's enabled flag, and only a visible cursor tracks the pointer.
		if (this.image.enabled)
		{
			this.SetPosition(Interaction.Instance.Position);
		}
	}
	
	public static void Show(InteractiveObject obj)
	{
		ConsubarCursorUI.Instance.SetPosition(Interaction.Instance.Position);
		ConsubarCursorUI.Instance.SetIcon(UIUtils.GetIconName(obj.name));
	}
	
	public static void Hide()
	{
		ConsubarCursorUI.Instance.SetIcon(null);
	}
	
	private void SetIcon(string iconName)
	{
		// A null name clears the sprite and hides the image; Hide uses this.
		this.image.sprite = ((iconName == null) ? null : Utils.LoadSprite(iconName));
		this.image.enabled = !string.IsNullOrEmpty(iconName);
	}
	
	private void SetPosition(Vector2 position)
	{
		// The Vector2 becomes a Vector3 with z set to 0.
		base.transform.position = position;
	}
}
