/*
 * Shows the active dungeon character's mana as text and a fill bar, and wires up an options button
 * and an info button. Start subscribes to mana use, replenish, attribute and level-up events and
 * draws once, and OnDestroy removes those subscriptions. The info button toggles a panel and
 * closes all open windows before showing it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ManaStatsUI : MonoBehaviour
{
	Character character;

	[SerializeField]
	Image manaFill;

	[SerializeField]
	TextMeshProUGUI manaText;

	[SerializeField]
	Button optionsButton;

	[SerializeField]
	Button infoButton;

    private UIPanel _infoPanel;

    #region Startup and configuration
    void Awake()
    {
		if (!manaFill)
		{
			Debug.LogError("No manaFill defined!");
		}

		if (!manaText)
		{
			Debug.LogError("No manaText defined!");
		}

		if (!optionsButton)
		{
			Debug.LogError("No optionsButton defined!");
		}

		if (!infoButton)
		{
			Debug.LogError("No infoButton defined!");
		}
	}

	void Start()
	{
		if (Dungeon.active != null)
		{
			character = Dungeon.active.Character;
			if (character)
			{
				character.OnCharacterUseMana+=OnManaChangedListener;
				character.OnCharacterReplenishMana+=OnManaChangedListener;
				character.OnAttributesChanged+=OnAttributeChangedListener;
				character.OnCharacterLevelUp+=OnAttributeChangedListener;
				OnAttributeChangedListener();
			}
		}
	}

	private void OnDestroy()
	{
		if (character)
		{
			character.OnCharacterUseMana-=OnManaChangedListener;
			character.OnCharacterReplenishMana-=OnManaChangedListener;
			character.OnAttributesChanged-=OnAttributeChangedListener;
			character.OnCharacterLevelUp-=OnAttributeChangedListener;
		}
	}
	#endregion

	#region Listeners
	void OnEnable()
	{
		optionsButton.onClick.AddListener(OnOptionsButtonClickListener);
		infoButton.onClick.AddListener(OnInfoClickListener);
	}

	void OnDisable()
	{
		optionsButton.onClick.RemoveListener(OnOptionsButtonClickListener);
		infoButton.onClick.RemoveListener(OnInfoClickListener);
	}

	void OnAttributeChangedListener()
	{
		// The redraw ignores the amount and reads current mana directly, so zero is passed.
		OnManaChangedListener(0);
	}

	void OnManaChangedListener(int amount)
	{
		// For example, 15 of 60 mana fills 0.25. Clamp01 keeps the fill within 0 to 1.
		float t = (float)character.mana / character.manaMax;
		manaText.text = string.Format("{0:D}", character.mana);
		manaFill.fillAmount = Mathf.Clamp01(t);
    }

	private void OnOptionsButtonClickListener()
	{
		UIManager.Show(WindowType.ScreenOptions);
	}

	void OnInfoClickListener()
	{
		if (_infoPanel != null)
		{
			UIManager.Close(_infoPanel);
			_infoPanel = null;
		}
		else
		{
			// Closing all windows first leaves the info screen as the only one open.
			UIManager.CloseAll();
			_infoPanel = UIManager.Show(WindowType.ScreenInfo);
		}
	}
	#endregion
}
