/*
 * Lets a rune item cast a skill. The serialized Skill asset is cloned once, on first request. When
 * state is restored, the clone's mana cost, cooldown and dice are filled from item data. Using the
 * rune on a character or interactive object hands the clone and target to the user's
 * CombatBehaviour.
 */
using DataStore;
using UnityEngine;

[RequireComponent(typeof(InteractiveObject))]
public class RuneBehaviour : MonoBehaviour
{
	private InteractiveObject obj;
	[SerializeField]
	private Skill skill;
	private Skill _cached_skill;

	public void Awake()
	{
		obj = GetComponent<InteractiveObject>();
		if (obj == null)
		{
			Debug.LogError("The object must have an InteractiveObject script attached!");
		}

		obj.OnStateRestored += OnStateRestoredListener;
	}

	void OnDestroy()
	{
		if (obj != null) {
			obj.OnStateRestored -= OnStateRestoredListener;
		}
	}

	void OnEnable()
	{
		// Use is handled only while the component is enabled; OnDisable removes the same handler.
		obj.OnUseWith += new InteractiveObject.OnDropHandler(OnUseWithListener);
	}

	void OnDisable()
	{
		obj.OnUseWith -= new InteractiveObject.OnDropHandler(OnUseWithListener);
	}

    // handles state when the rune is loaded from save / instantiated
	void OnStateRestoredListener(DataStore2.IItemData idata)
	{
        Skill skill = GetSkill();
        if (skill == null)
        {
            Debug.LogError("No skill on " + gameObject.name + " rune!");
            return;
        }

        Query item = Query.Create(idata);


        skill.manaCost = Configurations.FindValue<int>(item.Get("mana"));
        skill.cooldown = Configurations.FindValue<float>(item.Get("cooldown"));
        var strValue = Configurations.FindValue<string>(item.Get("base"));
        // An empty or "-" base entry keeps the dice the asset already has.
        if (!string.IsNullOrEmpty(strValue) && strValue != "-")
        {
            skill.dice = Dice.Parse(strValue);
        }
	}

	public Skill GetSkill()
	{
		if (_cached_skill != null)
			return _cached_skill;

		// Cloning leaves the shared asset untouched, so values written for one rune do not leak
		// into others.
		return _cached_skill = Object.Instantiate(skill);
	}

	bool OnUseWithListener(InteractiveObject obj, GameObject user, Target target)
	{
		if (target.Type == Target.TargetType.Character || target.Type == Target.TargetType.InteractiveObject)
		{
			var combat = user.GetComponent<CombatBehaviour>();
			if (combat != null)
			{
				return combat.UseRuneSkill(GetSkill(), target.asGameObject());
			}
		}
		return false;
	}
}
