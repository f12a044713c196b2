/*
 * Holds the runtime stats of an equippable item and rebuilds them from configuration tables.
 * SetMemento restores owner, durability, level and element, then UpdateBaseStats reads the item's
 * config rows to fill the attribute block, attack timing and mana cost, and pushes those timings
 * onto cloned skills. GetEffect turns the attributes into a cached Effect, and ResetBaseStats
 * recomputes the stats and drops that cache so the next GetEffect rebuilds it. CreateMemento
 * writes the state back and flags the item deleted once durability reaches zero.
 */
using System.Collections.Generic;
using DataStore;
using DataStore2;
using I2.Loc;
using UnityEngine;
using Random = UnityEngine.Random;

[RequireComponent(typeof(InteractiveObject))]
public class EquipBehaviour : MonoBehaviour, Originator<IItemData>
{
    private InteractiveObject obj;

    [SerializeField] private WeaponType _weaponType;
    [SerializeField] private EquipmentType _equipmentType;

    public WeaponType weaponType
    {
        get { return _weaponType; }
        private set { _weaponType = value; }
    }

    public EquipmentType equipmentType
    {
        get { return _equipmentType; }
        private set { _equipmentType = value; }
    }

    public GameObject mesh;

    public Vector3 offset = Vector3.zero;
    public Vector3 scale = Vector3.one;
    public Vector3 rotation = Vector3.zero;

    private string _equippedBy;

    public string equippedBy
    {
        get { return _equippedBy; }
        set { _equippedBy = value; }
    }

    /// <summary>
    /// -1 marks durability as not yet rolled, and UpdateBaseStats replaces any negative value. For
    /// rings it doubles as an index into Constants.ringModifiers.
    /// </summary>
    private int _durability = -1;

    public int durability
    {
        get { return _durability; }
        set { _durability = value; }
    }

    private int _max_durability = -1;

    public int max_durability
    {
        get { return _max_durability; }
        set { _max_durability = value; }
    }

    private int _level;

    public int level
    {
        get { return _level; }
        set { _level = value; }
    }

    private float _attackDelay;

    public float attackDelay
    {
        get { return _attackDelay; }
        private set { _attackDelay = value; }
    }

    private float _attackDuration;

    public float attackDuration
    {
        get { return _attackDuration; }
        private set { _attackDuration = value; }
    }

    private float _hitTime;

    public float hitTime
    {
        get { return _hitTime; }
        private set { _hitTime = value; }
    }

    private int _manaCost;

    public int manaCost
    {
        get { return _manaCost; }
        set { _manaCost = value; }
    }

    /// <summary>
    /// Cleared and refilled on every UpdateBaseStats; GetEffect reads it only when its cache is
    /// empty.
    /// </summary>
    private Attributes attributes = new Attributes();
    private DamageType _elementalType;

    public DamageType elementalType
    {
        get { return _elementalType; }
        set { _elementalType = value; }
    }

    [SerializeField]
    private List<Skill> skills;

    private Effect _cached_effect;
    private List<Skill> _cached_skills;

    private void Awake()
    {
        obj = GetComponent<InteractiveObject>();

        if (obj == null)
        {
            Debug.LogError("The object must have an InteractiveObject script attached!");
        }
    }

    /// <summary>
    /// The saved fields are copied in before UpdateBaseStats because the durability roll and the
    /// ring modifier depend on the restored durability, and the damage dice depend on the restored
    /// element.
    /// </summary>
    public void SetMemento(Memento<IItemData> memento)
    {
        var state = memento.GetState();

        equippedBy = state.equippedBy;
        durability = state.durability;
        level = state.level;
        elementalType = state.elementalType;

        UpdateBaseStats();
    }

    public void CreateMemento(Memento<IItemData> memento)
    {
        var state = memento.GetState();

        // An item worn down to exactly 0 is saved as deleted; an unrolled -1 is not.
        state.deleted = durability == 0;
        state.equippedBy = equippedBy;
        state.durability = durability;
        state.level = level;
        state.elementalType = elementalType;

        memento.SetState(state);
    }

    private void UpdateBaseStats()
    {
        attributes.Clear();

        // Backpacks get no stats: attributes stay empty, and timing, mana and skills keep their
        // previous values.
        if (equipmentType == EquipmentType.Backpack) return;

        var query = Query.Create("Damage_cnf", this);
        max_durability = Configurations.FindValue<int>(query.Get("dura"));

        // Fresh items roll a starting durability. Rings pick 1..Length-1 because Unity's integer
        // Random.Range excludes the top, so index 0 of ringModifiers is never chosen. Other items
        // roll between 10% (at least 2) and 50% of max: max_durability 40 gives Random.Range(4,
        // 20), so 4..19, and 10 gives floor(1) raised to 2 and floor(5), so 2..4.
        if (durability < 0)
        {
            if (equipmentType == EquipmentType.Ring)
            {
                durability = Random.Range(1, Constants.ringModifiers.Length);
            }
            else if (max_durability > 0)
            {
                var min = Mathf.FloorToInt(max_durability * 0.1f);
                min = Mathf.Max(min, 2);
                var max = Mathf.FloorToInt(max_durability * 0.5f);
                durability = Random.Range(min, max);
            }
        }

        if (equipmentType == EquipmentType.Weapon)
        {
            // Each elemental type passes a different second argument to Dice.Parse for the same
            // base string; non-elemental weapons use the one-argument form.
            var baseDice = elementalType == DamageType.Fire
                ? Dice.Parse(Configurations.FindValue<string>(query.Get("base")), 2)
                : elementalType == DamageType.Poison
                    ? Dice.Parse(Configurations.FindValue<string>(query.Get("base")), 4)
                    : elementalType == DamageType.Ice
                        ? Dice.Parse(Configurations.FindValue<string>(query.Get("base")), 6)
                        : elementalType == DamageType.Shock
                            ? Dice.Parse(Configurations.FindValue<string>(query.Get("base")), 8)
                            : Dice.Parse(Configurations.FindValue<string>(query.Get("base")));

            attributes.damage = baseDice.Pack();
            attributes.criticalChance = Configurations.FindValue<int>(query.Get("chance"));
        }
        else if (equipmentType == EquipmentType.Armor)
        {
            attributes.armor = Configurations.FindValue<int>(query.Get("base"));
        }
        else if (equipmentType == EquipmentType.Helmet)
        {
            attributes.armor = Configurations.FindValue<int>(query.Get("base"));
        }
        else if (equipmentType == EquipmentType.Shield)
        {
            attributes.blockAmount = Configurations.FindValue<int>(query.Get("base"));
            attributes.blockChance = Configurations.FindValue<int>(query.Get("chance"));
        }
        else if (equipmentType == EquipmentType.Ring)
        {
            // A durability past the end of the table logs and returns, leaving attack timing, mana
            // and skill values untouched.
            if (Constants.ringModifiers.Length <= durability)
            {
                Debug.LogError(string.Format("No ringModifier with index of {0}", durability));
                return;
            }

            attributes = Constants.ringModifiers[durability].attribute;
        }

        // This second lookup builds its query from the item alone rather than the Damage_cnf
        // table, and reads timing and mana.
        query = Query.Create(this);
        hitTime = Configurations.FindValue<float>(query.Get("hit_time"));
        attackDuration = Configurations.FindValue<float>(query.Get("atk_dur"));
        attackDelay = Configurations.FindValue<float>(query.Get("cooldown"));
        manaCost = Configurations.FindValue<int>(query.Get("mana"));

        // Only Default-type skills take the hit time and attack duration; every skill gets the
        // cooldown and mana cost. These writes land on the clones returned by GetSkills.
        foreach (var s in GetSkills())
        {
            if (s.type == Skill.Type.Default)
            {
                s.delay = hitTime;
                s.duration = attackDuration;
            }
            s.cooldown = attackDelay;
            s.manaCost = manaCost;
        }
    }

    public Effect GetEffect()
    {
        // Built once from the current attributes. Only ResetBaseStats clears it, so a call to
        // UpdateBaseStats on its own does not change the returned Effect.
        if (_cached_effect != null) return _cached_effect;

        _cached_effect = new Effect();

        foreach (var m in attributes.ToModifier())
        {
            _cached_effect.Add(m);
        }

        return _cached_effect;
    }

    public List<Skill> GetSkills()
    {
        // Each serialized skill is cloned once so per-item timings never touch the shared assets;
        // later calls return the same clones.
        if (_cached_skills != null) return _cached_skills;

        _cached_skills = new List<Skill>();

        foreach (var skill in skills)
        {
            _cached_skills.Add(Instantiate(skill));
        }

        return _cached_skills;
    }

    /// <summary>
    /// Returns the trigger of the first Default skill, or None if there is none.
    /// </summary>
    public AnimationParameters GetDefaultSkillAnimationTrigger()
    {
        foreach (var skill in GetSkills())
        {
            if (skill.type == Skill.Type.Default)
            {
                return skill.animationTrigger;
            }
        }

        return AnimationParameters.None;
    }

    // Call once when equipped to reset base stats that is affected by user.
    public void ResetBaseStats()
    {
        // Stats are recomputed before the cache is cleared so the next GetEffect is built from the
        // fresh attributes.
        UpdateBaseStats();
        _cached_effect = null;
    }
}
