/*
 * Base ScriptableObject for combat skills, holding cost, cooldown, range and timing data. Perform
 * is a coroutine that spawns configured effect prefabs along a timeline of pre-delay, delay and
 * duration. Use starts the cooldown and spends mana, Update counts it down, and CanUse checks
 * both. The damage helpers apply damage to victims and raise OnHit on unblocked hits, which the
 * skill itself listens to so it can spawn on-hit effects at the victim. Spawned effects are
 * tracked in activeEffects so that DeInit can stop them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public abstract class Skill : ScriptableObject, IAction {

	public enum Type {

		Default,
		Critical,
		Activated,
		Passive

	}

	public enum Aggression {

		Offensive,
		Friendly,
		Defensive,
		Any

	}

	private GameObject _actor;
	private GameObject _target;
	public GameObject actor {

		get {
		
			return _actor;
		
		}
		set {
		
			_actor = value;
		
		}

	}

	protected bool IsActorActive {

		get {
		
			return actor != null && actor.activeInHierarchy;
		
		}

	}

	public GameObject target {

		get {
		
			return _target;
		
		}
		set {

            _target = value;
            	
		}

	}
	public AnimationParameters animationTrigger;
    public Skill.Type type;
    public Skill.Aggression aggr;
	public DamageType damageType;
	public int manaCost;
	public float delay;
    public float duration;
    public float cooldown;
	/// <summary>
	/// Seconds left until the skill can be used again: Use sets it, and Update lowers it but never
	/// below zero.
	/// </summary>
	protected float cooldownCounter;
	public float maxRange;
    public float minRange;
	public StopEvent stop;
    public List<SkillsEffect> effects = new List<SkillsEffect>();
    protected List<SkillEffect> activeEffects = new List<SkillEffect>();
    public bool blocking = true;
    public bool blockable = true;
    public float damageMultiplier = 1f;
    public Dice? dice { get; set; }
    public event Action<GameObject> OnHit;
    protected Skill() { }
    public virtual void Init() {

    }
    public virtual void DeInit() {
		// Only interruptible effects are stopped here; the others are left running.
		foreach (var eff in activeEffects) {
			if (eff == null) {
				continue;
			}
			if (eff.IsInteruptable) {
				eff.Stop();
			}
		}
        // Null entries come from effect prefabs that could not be instantiated or had no
        // SkillEffect component.
        activeEffects.RemoveAll(p => p == null);
    }
    protected virtual bool OnPreDelay() {
		if (type == Type.Critical && actor != null) {
			ScrollingCombatText.Show(actor.transform.position, CombatMessageType.CriticalHit);
		}
		return true;
    }
    protected virtual bool OnPostDelay() {
		return true;
    }
    /// <summary>
    /// Subscribes the skill to its own OnHit event, so each unblocked hit in DamageVictim spawns
    /// the OnHit-conditioned effects.
    /// </summary>
    private void OnEnable() {
        OnHit += OnHitListener;
    }
    private void OnDisable() {
        OnHit -= OnHitListener;
    }
    /// <summary>
    /// Times are measured from the start. Example: with delay 0.5, duration 2 and timed effects at
    /// 0.2, 0.8 and 3.0, it waits 0.2 and spawns the first effect, then waits 0.3 and runs
    /// OnPostDelay. It then waits 0.3 and spawns the 0.8 effect, and waits 1.2 to reach the
    /// duration. The 3.0 effect is never spawned.
    /// </summary>
    public virtual IEnumerator Perform() {
		if (actor == null) {
			Debug.LogError("Actor is null, cannot proceed.");
			yield break;
		}
		if (!OnPreDelay()) {
			Debug.LogWarning("Bailing out at OnPreDelay");
			yield break;
		}
		var skillsEffects = effects.FindAll(p => p.condition == EffectCondition.OnPreDelay);
		foreach (var skillsEffect in skillsEffects) {
			activeEffects.Add(CreateEffect(skillsEffect));
		}
		// Each effect's delay is an absolute offset from the start, so every wait is the gap since
		// the previous spawn.
		var active = effects.FindAll(p => p.condition == EffectCondition.Time).OrderBy(p => p.delay);
		var enumerator = active.GetEnumerator();
		enumerator.MoveNext();
		float delay = 0.0f;
		while (enumerator.Current != null) {
			var newDelay = enumerator.Current.delay; 
			// Effects due after the skill's delay are left pending for the post-delay loop.
			if (newDelay > this.delay) {
				break;
			}
			yield return new WaitForSeconds(newDelay - delay);
			delay = newDelay;
			activeEffects.Add(CreateEffect(enumerator.Current));
			if (!enumerator.MoveNext()) {
				enumerator = active.GetEnumerator();
				break;
			}
        }
        if (delay < this.delay) {
			yield return new WaitForSeconds(this.delay - delay);
			delay = this.delay;
        }
		if (!OnPostDelay()) {
			Debug.LogWarning("Bailing out at OnPostDelay");
			yield break;
		}
		while (enumerator.Current != null) {
			var newDelay = enumerator.Current.delay; 
			if (newDelay > duration) {
				break;
			}
			yield return new WaitForSeconds(newDelay - delay);
			delay = newDelay;
			activeEffects.Add(CreateEffect(enumerator.Current));
			if (!enumerator.MoveNext()) {
				break;
			}
		}
        // Keeps the coroutine open until duration seconds after the start, so a caller yielding on
        // Perform waits for the whole skill.
        if (delay < duration) {
            yield return new WaitForSeconds(duration-delay);
        }
    }
    private void OnHitListener(GameObject target) {
		foreach (var skillsEffect in effects) {
			if (skillsEffect.condition == EffectCondition.OnHit) {
                activeEffects.Add(CreateEffect(skillsEffect, target));
			}
		}
    }
    /// <summary>
    /// Returns null when the prefab cannot be instantiated or has no SkillEffect; Perform and
    /// OnHitListener still add that null to activeEffects.
    /// </summary>
    protected SkillEffect CreateEffect(SkillsEffect skillsEffect, GameObject target = null) {
        var effGo = Utils.InstantiatePrefab(skillsEffect.effect);
		if (effGo == null) {
			return null;
		}
		effGo.transform.rotation = skillsEffect.effect.transform.rotation;
		var skillEffect = effGo.GetComponent<SkillEffect>();
        if (skillEffect == null) {
            return null;
        }
        InitEffect(skillEffect, target);
		skillEffect.StartEffect();
        return skillEffect;
    }
    /// <summary>
    /// Spawns at a given position and adds a plain SkillEffect if the prefab has none. It forces
    /// the given duration and adds the effect to activeEffects itself.
    /// </summary>
    protected void CreateEffect(GameObject effectPrefab, Vector3 position, float duration = 1.0f) {
        var go = Instantiate(effectPrefab, position, effectPrefab.transform.rotation);
        if (go == null) {
            return;
        }
        var skillEffect = go.GetComponent<SkillEffect>();
        if (skillEffect == null) {
            skillEffect = go.AddComponent<SkillEffect>();
        }
        skillEffect.duration = duration;
        InitEffect(skillEffect);
        skillEffect.StartEffect();
        activeEffects.Add(skillEffect);
    }
    protected virtual void InitEffect(SkillEffect effect, GameObject target = null) {
        effect.actor = actor;
        if (target != null) {
            effect.target = target;
        } else {
            effect.target = this.target;
        }
    }
    /// <summary>
    /// Unity does not send Update to a ScriptableObject, so the owner must call this every frame
    /// for the cooldown to expire.
    /// </summary>
    public void Update() {
		cooldownCounter = Mathf.Max(0.0f, cooldownCounter - Time.deltaTime);
    }
    public void Use() {
		// The lockout includes the skill's duration; for example, cooldown 3 and duration 1 keep
		// CanUse false for 4 seconds.
		cooldownCounter = cooldown + duration;
		if (actor != null && manaCost > 0) {
			var character = actor.GetComponent<Character>();
			if (character != null) {
				character.UseMana(manaCost);
			}
		}
	}
	public virtual bool CanUse(int currentMana) {
		// A counter below one millionth counts as finished, and mana exactly equal to manaCost is
		// enough.
		return cooldownCounter < 1.0E-06f && !(manaCost > currentMana);
	}
	public float CooldownCounter {

		get {

			return cooldownCounter;

		}

	}
	public virtual bool InRange(Vector3 position, GameObject target) {
		// Targets with a Character use the hitbox overload, while other objects are tested as a
		// single point.
		var character = target.GetComponent<Character>();
		if (character != null) {
			return InRange(position, character);
		}
		var enemyPosition = target.transform.position;
		if (minRange > 0) {
			var circle = new Circle(position, minRange);
			if (circle.Contains(enemyPosition)) {
				return false;
			}
		}
		if (maxRange > 0) {
			var circle = new Circle(position, maxRange);
			if (circle.Contains(enemyPosition)) {
				return true;
			}
		}
		return false;
	}
    public virtual bool InRange(Vector3 position, Character target) {
        if (minRange > 0) {
            var circle = new Circle(position, minRange);
            if (circle.Contains(target.transform.position)) {
                return false;
            }
        }
        // Max range accepts any overlap with the hitbox, while min range tests only the target's
        // position.
        if (maxRange > 0) {
            var circle = new Circle(position, maxRange);
            return Utils.IntersectsCircleRect(circle, target.HitBoxWorld);
        }
        return false;
	}
	/// <summary>
	/// Priority is the dice roll plus the actor Character's attribute power, then the Character's
	/// own damage, then dice alone for actors that are not Characters, and finally 1 with an error.
	/// For example, a roll of 4 with power 3 gives 7.
	/// </summary>
	protected Damage GetDamage() {
        var character = actor.GetComponent<Character>();
		if (character != null) {
            if (dice != null) {
                var attr = character.GetAttributes();
                var power = dice.Value.Roll(0);
                return new Damage(power + attr.power, damageType);
            }
			return character.GetDamage();
		}
        if (dice != null) {
            return new Damage(dice.Value.Roll(0), damageType);
        }
		Debug.LogError("Skill '" + name + "' has no damage");
		return new Damage(1f, damageType);
	}
	protected void DamageVictims(IEnumerable<Character> victims, Damage damage) {
		foreach (var victim in victims) {
			DamageVictim(victim, damage);
		}
    }
    protected virtual void DamageVictim(Character victim, Damage damage) {
		if (damageType != DamageType.Neutral) {
			damage.ChangeType(damageType);
		}
		damage.MultiplyDamage(damageMultiplier);
		// BlockCheck may change the damage through ref, and the victim still takes it; a blocked
		// hit only skips the modifiers and OnHit.
		var blocked = blockable && victim.BlockCheck(this, ref damage);
		victim.TakeDamage(damage);
		if (blocked) {
			return;
		}
        var modifiers = GetModifiers();
        if (modifiers != null) {
            victim.ApplyModifiers(modifiers);
        }
        if (OnHit != null) {
            OnHit(victim.gameObject);
        }
    }
    protected virtual IEnumerable<Modifier> GetModifiers() {
        return null;
    }
}
