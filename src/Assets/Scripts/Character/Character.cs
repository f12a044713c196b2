/*
 * Holds one combat unit's status flags, hitpoints, mana, level, XP and attributes, and routes
 * damage, healing, mana use, modifiers and colour flashes, announcing changes through its events.
 * Total attributes are rebuilt from base, gained and effect-added sets whenever any of them
 * changes, and maximum hitpoints and mana are read from that total. Attack resolution runs
 * BlockCheck first, so listeners can mark damage blocked, then TakeDamage, which ends in Death at
 * zero hitpoints. The unit registers with Dungeon.active on enable and unregisters on disable, and
 * it saves or restores itself through a hero memento or an enemy memento.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DataStore;
using DataStore2;
using Extensions;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class Character : MonoBehaviour, DataStore.Originator<IHeroData>, DataStore.Originator<IEnemyData>
{
    public enum Side
    {
        None    = 0,
        Heroes  = 1 << 0,
        Enemies = 1 << 1
    }

    /// <summary>
    /// Alive is zero, so Is(State.Alive) is true for any flag set; a living unit is one without
    /// Dead.
    /// </summary>
    [Flags]
    public enum State
    {
        Alive    = 0,
        Dead     = 1 << 0,
        Stunned  = 1 << 1,
        Sleeping = 1 << 2,
        Slow     = 1 << 3,
        Haste    = 1 << 4,
        Uber     = 1 << 5,
        Mini     = 1 << 6,
        Chicken  = 1 << 7,
        Poisoned = 1 << 8,
        Regen    = 1 << 9,
        Blinded  = 1 << 10,

        NonBlocking = Slow | Haste | Poisoned | Regen | Blinded,
        All         = Stunned | Sleeping | Slow | Haste | Uber | Mini | Chicken | Dead | Regen | Blinded | Poisoned
    }

    /// <summary>
    /// Damage is passed by ref so listeners can change it, and BlockCheck reads IsBlocked after
    /// they run.
    /// </summary>
    public delegate void AttackEventHandler(Skill attack, ref Damage damage);
    /// <summary>
    /// A true result makes TakeDamage drop the hit; with several subscribers only the last one's
    /// return value counts.
    /// </summary>
    public delegate bool OnImmunityEventHandler();
    
    public State state;

    /// <summary>
    /// BoundsWorld uses all three axes; HitBoxWorld uses only x and z.
    /// </summary>
    public Bounds hitBoxLocal = new Bounds(new Vector3(0f, 0.5f, 0f), Vector3.one);
    public Side side = Side.Enemies;

    private WeaponType _weaponType = WeaponType.Sword;
    private DamageType _damageType;
    private float _attackDelay;
    private string _name;

    private int _level = 1;
    private const int _levelCap = 10;
    private int _xp = 0;

    /// <summary>
    /// A negative value means "unset", and restoring a memento replaces it with the maximum.
    /// </summary>
    public int hitpoints = -1;
    public int mana = -1;
    /// <summary>
    /// TakeDamage floors hitpoints at 1 instead of 0, so damage can't kill the unit.
    /// </summary>
    public bool godMode;

    /// <summary>
    /// The total is base plus gained plus add: add holds effect modifiers, gained holds level-up
    /// picks, and only base and gained go into a hero memento.
    /// </summary>
    private Attributes attributesBase = new Attributes();
    private Attributes attributesAdd = new Attributes();
    private Attributes attributesTotal = new Attributes();
    private Attributes attributesGained = new Attributes();

    /// <summary>
    /// Top-down footprint: world x becomes the rect's x and world z its y. For position (2,0,5) and
    /// the default box (min x and z -0.5, size 1), the rect is (1.5, 4.5, 1, 1).
    /// </summary>
    public Rect HitBoxWorld
    {
        get
        {
            Vector3 p = transform.position;
            return new Rect(p.x + hitBoxLocal.min.x, transform.position.z + hitBoxLocal.min.z,
                            hitBoxLocal.size.x, hitBoxLocal.size.z);
        }
    }

    public Bounds BoundsWorld { get { return new Bounds(transform.position + hitBoxLocal.center, hitBoxLocal.size); } }

    public bool IsFriendly(Character other)
    {
        return side == other.side;
    }

    /// <summary>
    /// Every requested bit must be set, so Is(Stunned | Sleeping) needs both flags; IsAny needs at
    /// least one.
    /// </summary>
    public bool Is(State state)
    {
        return (this.state & state) == state;
    }

    public bool IsAny(State state)
    {
        return (this.state & state) != 0;
    }

    /// <summary>
    /// Fires even if the flag was already set, and the event carries the whole new flag set.
    /// </summary>
    public void RaiseState(State state)
    {
        this.state |= state;

        if (OnCharacterStateChange != null) OnCharacterStateChange(this.state);
    }

    public void RemoveState(State state)
    {
        this.state &= ~state;
        
        if (OnCharacterStateChange != null) OnCharacterStateChange(this.state);
    }

    public WeaponType weaponType { get { return _weaponType; } set { _weaponType = value; } }
    public DamageType damageType { get { return _damageType; } set { _damageType = value; } }
    public float attackDelay     { get { return _attackDelay; } set { _attackDelay = value; } }
    public string name           { get { return _name; }        set { _name = value; } }
    public int level             { get { return _level; } private set { _level = value; } }
    public int levelCap          { get { return _levelCap; } }
    public int xp                { get { return _xp; } private set { _xp = value; } }

    /// <summary>
    /// xp is a running total, so progress is measured from the cumulative requirement of the
    /// current level. If that requirement is 100, heroExp(level + 1) is 50 and xp is 125, the
    /// result is 0.5.
    /// </summary>
    public float xpPercent
    {
        get
        {
            float xpNormalized = xp - SheetUtils.heroExpCumulative(level);
            int fullExpLevel = SheetUtils.heroExp(level + 1);
            return Mathf.Clamp01(xpNormalized / fullExpLevel);
        }
    }

    public int hitpointsMax     { get { return attributesTotal.hitpoints; } }
    /// <summary>
    /// Float division, so a zero maximum yields infinity or NaN rather than an exception.
    /// </summary>
    public float healthPercent  { get { return (float) hitpoints / hitpointsMax; } }
    public int manaMax          { get { return attributesTotal.mana; } }
    public float manaPercent    { get { return (float) mana / manaMax; } }

    public event System.Action OnCharacterDeath;
    public event System.Action OnCharacterLevelUp;
    public event System.Action OnAttributesChanged;
    public event System.Action OnXpGained;
    public event System.Action OnCharacterMissedDamage;
    public event Action<int> OnCharacterReplenishMana;
    public event Action<int> OnCharacterUseMana;
    public event Action<Damage> OnCharacterHeal;
    public event Action<Damage> OnCharacterTakeDamage;
    public event Action<State> OnCharacterStateChange;
    public event Action<Cell> OnPebbleUse;

    public event OnImmunityEventHandler OnImmunityCheck;
    public event AttackEventHandler OnBlockCheck;
    
    public List<Modifier> activeModifiers;

    public AnimationCurve damageFlashCurve = new AnimationCurve(
            new Keyframe(0f, 0f),
            new Keyframe(0.25f, 1f),
            new Keyframe(0.75f, 1f),
            new Keyframe(1f, 0f));

    public bool HealthBar = true;

    [SerializeField]
    private bool flying;
    public bool IsFlying { get { return flying; } }

    /// <summary>
    /// Only registers if a dungeon is already active at enable time.
    /// </summary>
    protected void OnEnable()
    {
        if(Dungeon.active != null)
        {
            Dungeon.active.AddCharacter(this);
        }
    }

    protected void OnDisable()
    {
        if(Dungeon.active != null)
        {
            Dungeon.active.RemoveCharacter(this);
        }

        // Walks from the end, so if DeInit removes the current entry from the list, the entries
        // still to visit keep their indices.
        if(activeModifiers != null && activeModifiers.Count>0)
        {
            for(int index = activeModifiers.Count-1; index>=0; index--)
            {
                activeModifiers[index].DeInit();
            }
        }
    }

    #region Memento
    /// <summary>
    /// Attributes are copied and recomputed before the sentinel checks, so hitpointsMax and manaMax
    /// are current. A negative saved value becomes the maximum, and exactly zero hitpoints calls
    /// Death.
    /// </summary>
    public void SetMemento(Memento<IHeroData> memento)
    {
        IHeroData state = memento.GetState();
        name = state.name;
        mana = state.mana;
        hitpoints = state.hitpoints;
        level = state.level;
        xp = state.xp;

        attributesBase.CopyFrom(state.attributesBase);
        attributesGained.CopyFrom(state.attributesGained);

        AttributesChanged();

        if(hitpoints < 0)
        {
            hitpoints = hitpointsMax;
        }

        if(hitpoints <= 0)
        {
            Death();
        }

        if(mana < 0)
        {
            mana = manaMax;
        }
    }

    /// <summary>
    /// Fills the memento's own state object and writes it back; effect attributes and state flags
    /// are not saved.
    /// </summary>
    public void CreateMemento(Memento<IHeroData> memento)
    {
        IHeroData state = memento.GetState();
        state.name = name;
        state.hitpoints = hitpoints;
        state.mana = mana;
        state.level = level;
        state.xp = xp;

        attributesBase.CopyTo(state.attributesBase);
        attributesGained.CopyTo(state.attributesGained);
        
        memento.SetState(state);
    }

    /// <summary>
    /// Restores the flag set as saved, including Dead, without calling Death, so OnCharacterDeath
    /// does not fire here.
    /// </summary>
    public void SetMemento(Memento<IEnemyData> memento)
    {
        IEnemyData state = memento.GetState();
        hitpoints = state.health;
        this.state = (State)state.state;
        AttributesChanged();

        if(hitpoints < 0)
        {
            hitpoints = hitpointsMax;
        }
    }

    public void CreateMemento(Memento<IEnemyData> memento)
    {
        IEnemyData state = memento.GetState();
        state.health = hitpoints;
        state.state = (int)this.state;
        memento.SetState(state);
    }
    #endregion

    #region Attributes

    /// <summary>
    /// Current hitpoints and mana are not clamped to the new maxima.
    /// </summary>
    private void AttributesChanged()
    {

        ComputeAttributes();

        if(OnAttributesChanged != null) OnAttributesChanged();
    }

    /// <summary>
    /// Derived pools come after the sum: Health 3 and HitPoints 20 give 50 hitpoints, and Power 4
    /// and Mana 10 give 22 mana. The result replaces the attributesTotal reference.
    /// </summary>
    private Attributes ComputeAttributes()
    {
        attributesTotal = attributesBase + attributesGained + attributesAdd;
        attributesTotal[Attributes.Type.HitPoints] += 10 * attributesTotal[Attributes.Type.Health];
        attributesTotal[Attributes.Type.Mana] += 3 * attributesTotal[Attributes.Type.Power];
        return attributesTotal;
    }

    public Attributes GetAttributes() { return attributesTotal; }

    /// <summary>
    /// Heroes scale a configured base: base 3, upgrade 0.1 and speed 5 give 4.5. Enemies use speed
    /// / 100, so 150 gives 1.5. Negative results become 0.
    /// </summary>
    public float GetSpeed()
    {
        Attributes attributes = GetAttributes();
        float result = 0f;

        if(side == Side.Heroes)
        {
            float baseSpeed = Configurations.FindParameter<float>("base_speed");
            float speedUpgrade = Configurations.FindParameter<float>("speed_upg");
            result = baseSpeed * (1f + attributes.speed * speedUpgrade);
        }
        else
        {
            result = attributes.speed / 100f;
        }

        return Mathf.Max(0f, result);
    }

    public Damage GetDamage() { return GetDamage(weaponType); }

    /// <summary>
    /// The Damage attribute holds packed dice. Swords add Strength, wands add Power, and other
    /// weapons add nothing: a roll of 4 plus Strength 3 deals 7. Mini overrides everything with 1
    /// pure damage, and Blinded marks the hit missed, which TakeDamage turns into a miss.
    /// </summary>
    public Damage GetDamage(WeaponType type)
    {
        if(Is(State.Mini))
        {
            return new Damage(1f, DamageType.Pure);
        }

        Attributes attributes = GetAttributes();
        
        int skillDamageBonus = (type == WeaponType.Sword) ? attributes[Attributes.Type.Strength]
                             : (type == WeaponType.Wand)  ? attributes[Attributes.Type.Power]
                             : 0;

        Dice dice = Dice.Unpack(attributes[Attributes.Type.Damage]);
        int dmg = dice.Roll();
        
        Damage damage = new Damage(dmg + skillDamageBonus, damageType);

        if(Is(State.Blinded))
        {
           damage.MakeMissed();
        }

        return damage;
    }

    /// <summary>
    /// Uses the current weaponType and ignores Mini and Blinded, reporting the dice range shifted
    /// by the same bonus.
    /// </summary>
    public void GetDamage(out int min, out int max)
    {
        Attributes attributes = GetAttributes();
        Dice damage = Dice.Unpack(attributes[Attributes.Type.Damage]);

        int skillDamageBonus = (weaponType == WeaponType.Sword) ? attributes[Attributes.Type.Strength]
                             : (weaponType == WeaponType.Wand)  ? attributes[Attributes.Type.Power]
                             : 0;
        
        Dice.GetMinMax(damage, out min, out max);
        min = min + skillDamageBonus;
        max = max + skillDamageBonus;
    }

    #endregion

    #region Effects

    /// <summary>
    /// The effect writes into attributesAdd by ref, and the totals are recomputed only when it
    /// reports a change.
    /// </summary>
    public void AddEffect(Effect effect)
    {
        bool applied = effect.ApplyAttrModifiers(ref attributesAdd);
        if(applied)
        {
            AttributesChanged();
        }
    }

    public void RemoveEffect(Effect effect)
    {
        bool applied = effect.RemoveAttrModifiers(ref attributesAdd);
        if(applied)
        {
            AttributesChanged();
        }
    }

    /// <summary>
    /// Compares the maxima before and after, and grants the increase to the current pools so it can
    /// be used at once: +1 Health raises hitpointsMax by 10 and heals 10.
    /// </summary>
    public void AddLevelUpAttribute(AttributeModifier modifier)
    {
        int hitpointsGain = hitpointsMax;
        int manaGain = manaMax;
        attributesGained[modifier.type] += modifier.value;
        AttributesChanged();
        hitpointsGain = hitpointsMax - hitpointsGain;
        manaGain = manaMax - manaGain;

        if(hitpointsGain>0) Heal(hitpointsGain);
        if(manaGain>0) ReplenishMana(manaGain);
    }

    #endregion

    /// <summary>
    /// The order matters. A dead unit ignores the hit, a miss shows text, and an immune unit drops
    /// the hit silently before even the zero-damage event. A blocked hit is zeroed but still
    /// reported. Any other hit goes through armor and resistances before hitpoints fall.
    /// </summary>
    public void TakeDamage(Damage damage)
    {
        if(Is(State.Dead))
        {
            return;
        }

        if(damage.IsMissed)
        {
            MissedDamage();
            return;
        }

        if(OnImmunityCheck != null && OnImmunityCheck())
        {
            return;
        }

        if(damage.IsBlocked)
        {
            damage.MultiplyDamage(0f);

            if(OnCharacterTakeDamage != null) OnCharacterTakeDamage(damage);
        }
        else
        {
            ApplyResistances(ref damage);
            damage.Normalize();
            hitpoints = Mathf.Max(hitpoints - damage.Total, godMode ? 1 : 0);

            if(OnCharacterTakeDamage != null) OnCharacterTakeDamage(damage);

            // Each hit starts a new 0.25 s red flash coroutine on every child renderer.
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            foreach(Renderer r in renderers)
            {
                StartCoroutine(Tint(0.25f, damageFlashCurve, r.material, Color.red, Color.red));
            }

            if(hitpoints <= 0)
            {
                Death();
            }
        }
    }
    
    public void MissedDamage()
    {
        ScrollingCombatText.Show(this.transform.position, CombatMessageType.Miss);

        if(OnCharacterMissedDamage != null)
            OnCharacterMissedDamage();
    }

    /// <summary>
    /// Armor reduces every hit first. Then the one matching element resistance scales the damage as
    /// a percentage: 25 multiplies by 0.75, while -50 multiplies by 1.5 and does not mark the hit
    /// as resisted.
    /// </summary>
    private void ApplyResistances(ref Damage damage)
    {
        Attributes attributes = GetAttributes();
        damage.ReduceDamage(attributes.armor);

        if(attributes.fireResistance != 0 && damage.Type == DamageType.Fire)
        {
            damage.MultiplyDamage(1f - attributes.fireResistance/100f, DamageType.Fire);

            if (attributes.fireResistance > 0)
                damage.MakeResisted();
        }

        if(attributes.iceResistance != 0 && damage.Type == DamageType.Ice)
        {
            damage.MultiplyDamage(1f - attributes.iceResistance/100f, DamageType.Ice);

            if (attributes.iceResistance > 0)
                damage.MakeResisted();
        }

        if(attributes.poisonResistance != 0 && damage.Type == DamageType.Poison)
        {
            damage.MultiplyDamage(1f - attributes.poisonResistance/100f, DamageType.Poison);

            if (attributes.poisonResistance > 0)
                damage.MakeResisted();
        }

        if(attributes.shockResistance != 0 && damage.Type == DamageType.Shock)
        {
            damage.MultiplyDamage(1f - attributes.shockResistance/100f, DamageType.Shock);

            if (attributes.shockResistance > 0)
                damage.MakeResisted();
        }
    }
    
    /// <summary>
    /// The rounded amount is capped at the missing hitpoints, but the event reports the requested
    /// amount. At 95/100, Heal(12.4) adds 5 and reports 12.4.
    /// </summary>
    public void Heal(float amount)
    {
        if(Is(State.Dead))
        {
            return;
        }

        int numHeal = Mathf.RoundToInt(amount);
        numHeal = Mathf.Min(numHeal, hitpointsMax - hitpoints);
        hitpoints += numHeal;

        if(OnCharacterHeal != null) OnCharacterHeal(new Damage(amount, DamageType.Pure));
    }

    /// <summary>
    /// Capped at the missing mana like Heal; the event carries the rounded request, not the amount
    /// added.
    /// </summary>
    public void ReplenishMana(float amount)
    {
        if(Is(State.Dead))
        {
            return;
        }

        int numRepl = Mathf.RoundToInt(amount);
        numRepl = Mathf.Min(numRepl, manaMax - mana);
        mana += numRepl;

        if(OnCharacterReplenishMana != null) OnCharacterReplenishMana(Mathf.RoundToInt(amount));
    }
    
    /// <summary>
    /// Dead or stunned units cannot block; otherwise handlers decide by marking the damage.
    /// </summary>
    public bool BlockCheck(Skill attack, ref Damage damage)
    {
        if(Is(State.Dead) || Is(State.Stunned))
        {
            return false;
        }

        if(OnBlockCheck != null) OnBlockCheck(attack, ref damage);
        
        return damage.IsBlocked;
    }
    
    /// <summary>
    /// Assigning Dead clears every other flag, and OnCharacterStateChange is not raised.
    /// </summary>
    private void Death()
    {
        state = State.Dead;

        if(OnCharacterDeath != null) OnCharacterDeath();
    }

    /// <summary>
    /// Threshold example: at level 1 with xp 90 and a cumulative requirement of 100 for level 2,
    /// adding 30 gives level 2, xp 100 and an overflow of 20. The overflow is re-added recursively,
    /// so one call can cross several levels. On reaching the cap, the overflow is dropped and xp
    /// stays at the threshold.
    /// </summary>
    public void AddXP(int xp)
    {
        if(level >= levelCap)
        {
            return;
        }

        int xpNext = this.xp + xp;
        int xpValue = SheetUtils.heroExpCumulative(level + 1);
        int xpOverflow = 0;
        if(xpNext >= xpValue)
        {
            MasterAudio.PlaySound3DAtVector3(AudioParameters.LevelUp, transform.position);

            level += 1;
            this.xp = xpValue;
            if(level < levelCap)
            {
                xpOverflow = xpNext - xpValue;
            }
            
            if(OnCharacterLevelUp != null) OnCharacterLevelUp();
        }
        else
        {
            this.xp = xpNext;
        }

        // Fires once per recursion step, after any level-up event.
        if(OnXpGained != null) OnXpGained();
        if(xpOverflow > 0)
        {
            AddXP(xpOverflow);
        }
    }

    /// <summary>
    /// Draws the hit rectangle on the ground plane and a solid cube for the 3D bounds, only in the
    /// dungeon's debug mode.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if(Dungeon.active != null && Dungeon.active.DebugMode)
        {
            Rect bounds = HitBoxWorld;
            Vector3 p1 = new Vector3(bounds.xMin, 0, bounds.yMin);
            Vector3 p2 = new Vector3(bounds.xMax, 0, bounds.yMin);
            Vector3 p3 = new Vector3(bounds.xMax, 0, bounds.yMax);
            Vector3 p4 = new Vector3(bounds.xMin, 0, bounds.yMax);
            Debug.DrawLine(p1, p2);
            Debug.DrawLine(p2, p3);
            Debug.DrawLine(p3, p4);
            Debug.DrawLine(p4, p1);

            Bounds b = BoundsWorld;
            Gizmos.DrawCube(b.center, BoundsWorld.size);
        }
    }

    #region Modifiers
    public void ApplyModifiers(IEnumerable<Modifier> modifiers)
    {
        if(modifiers.IsNullOrEmpty())
        {
            return;
        }

        foreach(Modifier m in modifiers)
        {
            ApplyModifier(m);
        }
    }

    /// <summary>
    /// Dead units take no modifiers. The target is set before Init and Apply, and the modifier is
    /// kept in activeModifiers only if Apply returns true.
    /// </summary>
    public void ApplyModifier(Modifier modifier)
    {
        if(Is(State.Dead))
            return;

        if(activeModifiers==null)
            activeModifiers = new List<Modifier>();

        modifier.target = this;
        modifier.Init();
        if(modifier.Apply()){
            activeModifiers.Add(modifier);
        }
    }

    /// <summary>
    /// Only drops the modifier from the list; it does not call DeInit.
    /// </summary>
    public void RemoveModifier(Modifier modifier)
    {
        if(activeModifiers==null)
            return;

        if(!activeModifiers.Remove(modifier))
        {
            UnityEngine.Debug.LogError("Trying to remove nonexistent modifier!");
        }
    }
    #endregion
    /// <summary>
    /// Spending is capped at current mana: with 3 mana, UseMana(5) spends 3 and reports 3.
    /// </summary>
    public void UseMana(int amount)
    {
        if(Is(State.Dead)) { return; }

        amount = Mathf.Min(mana, amount);
        mana -= amount;

        if(OnCharacterUseMana != null)
            OnCharacterUseMana(amount);
    }

    /// <summary>
    /// Only forwards the cell to OnPebbleUse listeners.
    /// </summary>
    public void PebbleUsed(Cell position)
    {
        if(OnPebbleUse != null)
            OnPebbleUse(position);
    }
    #region Flash
    /// <summary>
    /// Starts an independent coroutine for each child renderer's material.
    /// </summary>
    public void Tint(float duration, AnimationCurve flashCurve, Color texColor, Color tintColor, bool perma=false)
    {
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        foreach(Renderer r in renderers)
        {
            StartCoroutine(Tint(duration, flashCurve, r.material, texColor, tintColor, perma));
        }
    }

    /// <summary>
    /// Materials without both _Color and _Tint are left untouched. The colours move from white and
    /// black toward the targets by the curve value at elapsed / duration; the default curve peaks
    /// between 0.25 and 0.75 and returns to 0. The loop ends once t reaches 1, and the colours are
    /// reset to white and black unless perma is set.
    /// </summary>
    IEnumerator Tint(float duration, AnimationCurve flashCurve, Material material, Color texColor, Color tintColor, bool perma=false)
    {
        if(!material.HasProperty("_Color") || !material.HasProperty("_Tint"))
        {
            yield break;
        }

        Color texFrom = Color.white;
        Color tintFrom = Color.black;

        float elapsed = 0f;
        while(true)
        {
            float t = Mathf.Clamp01(elapsed/duration);
            float ct = flashCurve.Evaluate(t);
            
            Color curTex = Color.Lerp(texFrom, texColor, ct);
            Color curTint = Color.Lerp(tintFrom, tintColor, ct);
                
            material.SetColor("_Color", curTex);
            material.SetColor("_Tint", curTint);

            if(t>=1f)
            {
                break;
            }

            yield return null;
            elapsed += Time.deltaTime;
        }

        if(!perma)
        {
            material.SetColor("_Color", texFrom);
            material.SetColor("_Tint", tintFrom);
        }
    }
    #endregion
}
