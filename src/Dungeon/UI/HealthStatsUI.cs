/*
 * Shows the active dungeon character's health and experience progress and toggles a hero info
 * panel. Start subscribes once to the character's damage, heal, xp, attribute and level-up events,
 * and OnDestroy removes those subscriptions. Attribute and level changes redraw both health and
 * xp. The button listener is added on enable and removed on disable. The panel field records
 * whether this button opened the info panel, so the next click closes it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HealthStatsUI : MonoBehaviour
{
	Character character;

	[SerializeField]
	Image healthFill;

	[SerializeField]
	Image xpFill;

	[SerializeField]
	TextMeshProUGUI healthText;

	[SerializeField]
	TextMeshProUGUI levelText;

	[SerializeField]
	Button heroInfoButton;

	private UIPanel _heroInfoPanel;

	private void Awake()
	{

		if (!healthFill)
		{
			Debug.LogError("No healthFill defined!");
		}

		if (!xpFill)
		{
			Debug.LogError("No xpFill defined!");
		}

		if (!healthText)
		{
			Debug.LogError("No healthText defined!");
		}

		if (!levelText)
		{
			Debug.LogError("No levelText defined!");
		}

		if (!heroInfoButton)
		{
			Debug.LogError("No heroInfoButton defined!");
		}
		
	}

	void Start()
	{
		if (Dungeon.active != null)
		{
			character = Dungeon.active.Character;
			if (character)
			{
				character.OnCharacterTakeDamage+=OnHealthChangedListener;
				character.OnCharacterHeal+=OnHealthChangedListener;
				character.OnXpGained+=OnXpGainedListener;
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
			character.OnCharacterTakeDamage-=OnHealthChangedListener;
			character.OnCharacterHeal-=OnHealthChangedListener;
			character.OnXpGained-=OnXpGainedListener;
			character.OnAttributesChanged-=OnAttributeChangedListener;
			character.OnCharacterLevelUp-=OnAttributeChangedListener;
		}
	}

	void OnEnable()
	{
		heroInfoButton.onClick.AddListener(OnHeroInfoButtonClickListener);
	}

	void OnDisable()
	{
		heroInfoButton.onClick.RemoveListener(OnHeroInfoButtonClickListener);
	}

	void OnAttributeChangedListener()
	{
		// The health redraw ignores its damage argument, so a default value is enough.
		OnHealthChangedListener(default(Damage));
		OnXpGainedListener();
	}

	void OnHealthChangedListener(Damage damage)
	{
		// Float division gives the fill fraction, for example 30 of 120 hitpoints fills 0.25.
		// Clamp01 keeps values above the maximum or below zero inside 0 to 1.
		float t = (float)character.hitpoints / character.hitpointsMax;
		healthText.text = string.Format("{0:D}", character.hitpoints);
		healthFill.fillAmount = Mathf.Clamp01(t);
	}

	void OnXpGainedListener()
	{
		if (character.level >= character.levelCap)
		{
			levelText.text = string.Format("MAX");
			xpFill.fillAmount = 1;
		}
		else
		{
			// Subtracts the cumulative amount for the current level from total xp and divides by
			// the amount for the next level. For example, 250 xp with values 200 and 100 gives a
			// fill of 0.5.
			int current = character.xp - SheetUtils.heroExpCumulative(character.level);
			int next = SheetUtils.heroExp(character.level+1);
			float t = Mathf.Clamp01((float)current/next);
			levelText.text = string.Format("{0:D}", character.level);
			xpFill.fillAmount = t;
		}
	}

	void OnHeroInfoButtonClickListener()
	{
		if (character != null)
		{
			if (_heroInfoPanel != null)
			{
				UIManager.Close(_heroInfoPanel);
				_heroInfoPanel = null;
			}
			else
			{
				// The camera component is fetched before Show so the callback passed to
				// UIManager.Show can retarget it on the character.
				var camera = Camera.main.GetComponent<CameraMovementDungeon>();

				_heroInfoPanel = UIManager.Show(WindowType.SliderHeroInfo, (args) =>
				{
					if (camera)
					{
						camera.SetTarget(character.transform, false);
					}
				});

				var movement = character.GetComponent<CharacterMovement2>();
				// The character is only turned toward the camera while it is neither moving nor
				// turning.
				if (movement != null && !movement.IsMoving && !movement.IsTurning)
				{
					movement.Orient(Camera.main.transform.position);
				}
				if (camera)
				{
					camera.Focus(character.transform, new Vector2(-0.6f, 0), 0.25f);
				}
			}
		}
	}
}
