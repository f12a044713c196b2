/*
 * A single slot of an item or rune bar. The owner passes in the slot's moving transform and
 * background with SetBackground and then calls the Update methods to set the icon, stack,
 * durability, element, mana and cooldown. Background sprite index 0, 1 and 2 means normal,
 * targeted and disabled. Mana and cooldown each set a flag in _disabled, and the slot shows normal
 * only when both are clear. Pointer handlers raise the public events and time long presses with a
 * coroutine.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ConsubarSlotUI : MonoBehaviour, IPointerDownHandler, IPointerClickHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEventSystemHandler
{
	[SerializeField]
	private ConsubarSlotUI.Labels labels;
	/// <summary>
	/// When set by ShowInfo, deactivating the slot leaves the info text visible.
	/// </summary>
	private bool permanentInfo;
	private ConsubarSlotUI.RuneDisabled _disabled;
	private Coroutine _coroutine;
	public Action<ConsubarSlotUI> OnSlotClickEvent;
	private bool longPress;
	private Coroutine _longPress;
	[SerializeField]
	private float longPressThreshold;
	public Action<ConsubarSlotUI> OnSlotLongPressEvent;
	public Action<ConsubarSlotUI> OnSlotDragBeginEvent;
	public Action<ConsubarSlotUI> OnSlotPointerExitEvent;
	public Action<ConsubarSlotUI, GameObject> OnSlotPointerUpEvent;
	
	public ConsubarSlotUI()
	{
		this.longPressThreshold = 1f;
	}
	
	public bool LongPress
	{
		get
		{
			return this.longPress;
		}
	}
	
	/// <summary>
	/// Supplies the two hidden Labels fields; Clear, UpdateActive, SetTarget and the mana and
	/// cooldown code read them, so this must come first.
	/// </summary>
	public void SetBackground(RectTransform transform, MultiSpriteImage background)
	{
		this.labels.transform = transform;
		this.labels.background = background;
	}
	
	public void Clear()
	{
		// Resets to the normal sprite and the lowered y of -50; permanentInfo is left as it is.
		this.labels.background.SelectedSprite = (int)ConsubarSlotUI.Background.Normal;
		this.labels.transform.anchoredPosition = new Vector2(this.labels.transform.anchoredPosition.x, -50f);
		this.labels.info.text = string.Empty;
		this.labels.info.enabled = false;
	}
	
	public void UpdateActive(bool active, bool forcePosition = false)
	{
		// Only normal or targeted slots move or reset here; a disabled slot keeps its look unless
		// forcePosition moves it anyway.
		if (this.labels.background.SelectedSprite < (int)ConsubarSlotUI.Background.Disabled)
		{
			Vector2 anchoredPosition = this.labels.transform.anchoredPosition;
			// Active raises the labels to y 0, inactive lowers them to -50.
			this.labels.transform.anchoredPosition = new Vector2(anchoredPosition.x, (!active) ? -50 : 0);
			if (!active)
			{
				this.labels.background.SelectedSprite = (int)ConsubarSlotUI.Background.Normal;
				if (!this.permanentInfo)
				{
					this.labels.info.enabled = false;
				}
			}
		}
		if (forcePosition)
		{
			Vector2 anchoredPosition = this.labels.transform.anchoredPosition;
			this.labels.transform.anchoredPosition = new Vector2(anchoredPosition.x, (!active) ? -50 : 0);
			if (!active && !this.permanentInfo)
			{
				this.labels.info.enabled = false;
			}
		}
	}
	
	public void SetTarget()
	{
		if (this.labels.background.SelectedSprite < (int)ConsubarSlotUI.Background.Disabled)
		{
			// Highlights the slot unless it is disabled.
			this.labels.background.SelectedSprite = (int)ConsubarSlotUI.Background.Active;
		}
	}
	
	public void UpdateSprite(string itemName)
	{
		this.labels.item.sprite = ((itemName == null) ? null : Utils.LoadSprite(UIUtils.GetIconName(itemName)));
		this.labels.item.enabled = (itemName != null);
	}
	
	public void ShowInfo(string info, bool permanent = false)
	{
		this.labels.info.text = info;
		this.labels.info.enabled = true;
		this.permanentInfo = permanent;
	}
	
	public void UpdateStackCounter(int count)
	{
		// A count of 1 or less hides the stack badge, yet the text is still written, for example
		// "x1".
		bool stacked = count > 1;
		this.labels.stack.enabled = stacked;
		this.labels.stackText.enabled = stacked;
		this.labels.stackText.text = string.Format("x{0:D}", count);
	}
	
	public void UpdateDurability(int durability, int max_durability)
	{
		// For example, 30 of 120 fills a quarter of the bar.
		this.labels.durabilityBar.fillAmount = Mathf.Clamp01((float)durability / max_durability);
	}
	
	public void ToggleDurability(bool visible)
	{
		this.labels.durability.enabled = visible;
		this.labels.durabilityBar.enabled = visible;
	}
	
	public void UpdateEquipped(bool equipped)
	{
		this.labels.equipped.enabled = equipped;
	}
	
	public void UpdateElemental(DamageType type)
	{
		// The marker shows only for type values 1 to 4, but the sprite index is set to the raw
		// value either way; MultiSpriteImage ignores indexes it lacks.
		this.labels.elemental.enabled = ((int)type > 0 && (int)type < 5);
		this.labels.elemental.SelectedSprite = (int)type;
	}
	
	public void UpdateMana(int mana, int manaCost)
	{
		// Only the Mana flag changes here, so mana 20 against cost 15 still leaves the slot
		// disabled while the Cooldown flag is set.
		this._disabled = ((mana >= manaCost) ? (this._disabled & ~ConsubarSlotUI.RuneDisabled.Mana) : (this._disabled | ConsubarSlotUI.RuneDisabled.Mana));
		int sprite = (this._disabled == ConsubarSlotUI.RuneDisabled.None) ? (int)ConsubarSlotUI.Background.Normal : (int)ConsubarSlotUI.Background.Disabled;
		if (this.labels.manaBackground != null)
		{
			this.labels.manaBackground.SelectedSprite = sprite;
			this.labels.manaText.text = string.Format("{0:D}", manaCost);
		}
		if (this.labels.background != null)
		{
			this.labels.background.SelectedSprite = sprite;
		}
	}
	
	/// <summary>
	/// Stops any running counter before starting a new one, so only one counter drives the fill.
	/// </summary>
	public void UpdateCooldown(Skill skill)
	{
		if (this._coroutine != null)
		{
			base.StopCoroutine(this._coroutine);
		}
		this._coroutine = base.StartCoroutine(this.CooldownCounter(skill));
	}
	
	private IEnumerator CooldownCounter(Skill skill)
	{
		if (skill.CooldownCounter > 0f)
		{
			this.labels.cooldownFill.enabled = true;
			this.labels.cooldownFill.fillAmount = 1f;
			this._disabled |= ConsubarSlotUI.RuneDisabled.Cooldown;
		}
		if (this._disabled != ConsubarSlotUI.RuneDisabled.None)
		{
			this.labels.background.SelectedSprite = (int)ConsubarSlotUI.Background.Disabled;
			this.labels.manaBackground.SelectedSprite = (int)ConsubarSlotUI.Background.Disabled;
		}
		while (skill.CooldownCounter > 0f)
		{
			// The fill is remaining time over full cooldown: 2.5 of 5 seconds gives 0.5.
			float t = skill.CooldownCounter / skill.cooldown;
			this.labels.cooldownFill.fillAmount = Mathf.Clamp01(t);
			if (t < 1E-06f)
			{
				break;
			}
			yield return null;
		}
		this.labels.cooldownFill.enabled = false;
		this.labels.cooldownFill.fillAmount = 0f;
		// Only the Cooldown flag is cleared; a pending Mana flag keeps the disabled sprite.
		this._disabled &= ~ConsubarSlotUI.RuneDisabled.Cooldown;
		if (this._disabled == ConsubarSlotUI.RuneDisabled.None)
		{
			this.labels.background.SelectedSprite = (int)ConsubarSlotUI.Background.Normal;
			this.labels.manaBackground.SelectedSprite = (int)ConsubarSlotUI.Background.Normal;
		}
		this._coroutine = null;
		yield break;
	}
	
	public void OnPointerClick(PointerEventData eventData)
	{
		if (this.OnSlotClickEvent != null)
		{
			this.OnSlotClickEvent(this);
		}
	}
	
	public void OnPointerDown(PointerEventData eventData)
	{
		// Cancels a pending timer from an earlier press and clears LongPress before timing this
		// one.
		this.StopLongPress();
		this.longPress = false;
		this._longPress = base.StartCoroutine(this.LongPressCoroutine());
	}
	
	private void StopLongPress()
	{
		if (this._longPress != null)
		{
			base.StopCoroutine(this._longPress);
		}
	}
	
	private IEnumerator LongPressCoroutine()
	{
		// Real time, so the threshold still passes when time scale is 0.
		yield return new WaitForSecondsRealtime(this.longPressThreshold);
		this.longPress = true;
		if (this.OnSlotLongPressEvent != null)
		{
			this.OnSlotLongPressEvent(this);
		}
		yield break;
	}
	
	public void OnPointerUp(PointerEventData eventData)
	{
		// Cancels the timer but leaves LongPress as set, so pointer-up and click handlers can tell
		// a long press apart. pointerEnter is the object under the pointer at release.
		this.StopLongPress();
		if (this.OnSlotPointerUpEvent != null)
		{
			this.OnSlotPointerUpEvent(this, eventData.pointerEnter);
		}
	}
	
	public void OnBeginDrag(PointerEventData eventData)
	{
		// Starting a drag cancels a pending long press.
		this.StopLongPress();
		if (this.OnSlotDragBeginEvent != null)
		{
			this.OnSlotDragBeginEvent(this);
		}
	}
	
	/// <summary>
	/// Unity's event system picks the drag target by IDragHandler, so this empty handler is what
	/// lets OnBeginDrag reach the slot.
	/// </summary>
	public void OnDrag(PointerEventData eventData)
	{
	}
	
	[Serializable]
	private class Labels
	{
		/// <summary>
		/// Set in code through SetBackground rather than in the inspector.
		/// </summary>
		[HideInInspector]
		public RectTransform transform;
		[HideInInspector]
		public MultiSpriteImage background;
		public Image item;
		public TextMeshProUGUI info;
		public Image equipped;
		public Image durability;
		public Image durabilityBar;
		public MultiSpriteImage elemental;
		public Image stack;
		public TextMeshProUGUI stackText;
		public MultiSpriteImage manaBackground;
		public Image cooldownFill;
		public TextMeshProUGUI manaText;
	}
	
	private enum Background
	{
		Normal,
		Active,
		Disabled
	}
	
	/// <summary>
	/// Combined as bits: Mana | Cooldown is 3, and None means the slot is usable.
	/// </summary>
	[Flags]
	private enum RuneDisabled
	{
		None = 0,
		Mana = 1,
		Cooldown = 2
	}
}
