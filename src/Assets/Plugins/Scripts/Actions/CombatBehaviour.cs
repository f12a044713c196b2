/*
 * Gives a character its list of skills and runs them as Unity coroutines: single attacks, sticky
 * attacks that chase and re-attack one target, rune skills, passive skills and defensive counters.
 * Attacks pick a skill by aggression, type and CanUse(mana), walk through CharacterMovement2 until
 * the skill is in range, then run Use, Init, Perform and DeInit while currentSkill marks the
 * character as busy. StopBehaviour is the shared exit: it clears the target and current skill and
 * stops every coroutine on this component. Movement cell events and the Character block check are
 * hooked in OnEnable and unhooked in OnDisable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using Extensions;
using MoreLinq;

public class CombatBehaviour : ActionBehaviour
{
	public List<Skill> skills = new List<Skill>();

	private GameObject target;
	private CharacterMovement2 movement;
	private Skill currentSkill;
	private float interval;
	private bool intervalMovement;
	private bool isAttacking;
	private Character character;
	private float _curInterval;

	public GameObject Target { get { return target; } set { target = value; } }
	public bool IsAttacking { get { return isAttacking; } }
	public bool isBlockingAttack { get { return currentSkill != null && currentSkill.blocking; } }

	public event Action<Skill> OnUseSkill;
	public event Action<Skill> OnAfterUseSkill;

	/// <summary>
	/// Replaces each non-null skill with its own Instantiate copy, so cooldown, actor and target
	/// values set later belong to this character alone.
	/// </summary>
	protected void Awake ()
	{
		character = GetComponent<Character>();

		movement = GetComponent<CharacterMovement2>();
		if (movement == null)
			Debug.LogError("No movement script attached!");

		for (int i = 0; i < skills.Count; ++i)
		{
			if (skills [i] != null)
				skills [i] = Instantiate(skills [i]);
		}
	}
	
	protected void OnEnable ()
	{
		character.OnBlockCheck += OnBlockCheckListener;

		movement.OnCellEntered += OnCellEnteredListener;
	}
	
	protected void OnDisable ()
	{
		StopBehaviour();

		movement.OnCellEntered -= OnCellEnteredListener;

		character.OnBlockCheck -= OnBlockCheckListener;
	}

	/// <summary>
	/// With interval movement on, every cell entered halts the walk and arms _curInterval, which
	/// StickyAttacking waits out before it moves again.
	/// </summary>
	void OnCellEnteredListener (Cell cell, MovementArgs args)
	{
		if (intervalMovement)
		{
			_curInterval = interval;

			movement.Stop();
		}
	}

	/**
	 * Perform a single attack.
	 */
	public void SingleAttack (GameObject target, Skill.Aggression aggr = Skill.Aggression.Offensive, Skill.Type type = Skill.Type.Default, bool random = false)
	{
		Skill skill = null;
		if (random)
		{
			// The random pick draws from every usable skill of that aggression and type; otherwise
			// the first match in list order is used.
			var skills = FindUsableSkills(aggr, type);
			skill = skills.TakeOneRandom();
		}
		else
		{
			skill = FindUsableSkill(aggr, type);
		}

		if (skill == null)
		{
			Debug.LogError("No skill with " + aggr + " and type " + type + " usable on enemy " + target.name);
			return;
		}

		this.target = target;
		isAttacking = true;
		StartBehaviour();

		// Runs move-then-attack as one coroutine that calls StopBehaviour when it ends.
		StartCoroutine(SingleAttack(skill, this.target));
	}

	/**
	 * Perform a sticky attack until the target is dead or a new target arrives.
	 */
	public void StickyAttack (GameObject target)
	{
		// Re-targeting the same object returns early, so repeated calls do not start a second
		// chasing loop.
		if (target == this.target)
			return;

		this.target = target;
		isAttacking = true;
		StartBehaviour();

		StartCoroutine(StickyAttacking());
	}

	public bool UseSkill (Skill skill, GameObject target)
	{
		if (!skill.CanUse(character.mana))
			return false;

		currentSkill = skill;
		StartBehaviour();

		StartCoroutine(AttackWithSkill(skill, target));
		return true;
	}

	public bool UseRuneSkill (Skill skill, GameObject target)
	{
		if (!skill.CanUse(character.mana))
			return false;

		// Unlike UseSkill, this leaves currentSkill unset and skips Init, Perform and DeInit, so
		// it never makes the character busy.
		StartCoroutine(UseRuneSkillCoroutine(skill, target));
		return true;
	}

	IEnumerator UseRuneSkillCoroutine (Skill skill, GameObject target)
	{
		yield return null;

		skill.actor = this.gameObject;
		skill.target = target;
		skill.Use();

		if (OnUseSkill != null)
		{
			OnUseSkill(skill);
		}

		// The dungeon is told about the skill between the two events.
		Dungeon.active.UseSkill(skill);

		if (OnAfterUseSkill != null)
		{
			OnAfterUseSkill(skill);
		}
	}

	public override void StopBehaviour ()
	{
		if (currentSkill != null)
		{
			currentSkill.DeInit();
		}

		currentSkill = null;

		target = null;
		isAttacking = false;

		base.StopBehaviour();
		// StopAllCoroutines also ends any running attack, chase or passive skill, including the
		// coroutine that called this.
		StopAllCoroutines();
	}

	public void SetSkillCooldowns (Skill.Aggression aggr, float cooldown)
	{
		// Only Default-type skills get the new cooldown; passive and other types keep theirs.
		var matched = skills.Where(s => s.aggr == aggr && s.type == Skill.Type.Default);
		foreach (var skill in matched)
		{
			skill.cooldown = cooldown;
		}
	}

	public void SetIntervalMovement (float interval)
	{
		this.interval = interval;
		this.intervalMovement = true;
	}

	public Skill FindSkillInRange (Skill.Aggression aggr, GameObject target)
	{
		for (int i = 0; i < skills.Count; ++i)
		{
			var skill = skills [i];
			if (skill.aggr == aggr
			    && skill.type == Skill.Type.Default
			    && skill.CanUse(character.mana)
			    && skill.InRange(transform.position, target))
			{
				return skill;
			}
		}
		
		return null;
	}

	public Skill FindUsableSkill (Skill.Aggression aggr, Skill.Type type)
	{
		for (int i = 0; i < skills.Count; ++i)
		{
			var skill = skills [i];
			if (skill.aggr == aggr
			    && skill.type == type
			    && skill.CanUse(character.mana))
			    {
				return skill;
			}
		}

		return null;
	}

	public IEnumerable<Skill> FindUsableSkills (Skill.Aggression aggr)
	{
		return FindUsableSkills(aggr, Skill.Type.Default);
	}

	public IEnumerable<Skill> FindUsableSkills (Skill.Aggression aggr, Skill.Type type)
	{
		if (skills != null)
		{
			// The query is lazy, so CanUse(mana) is checked when the caller enumerates, not when
			// this returns.
			return skills.Where(s => s.aggr == aggr
		                         && s.type == type
		                         && s.CanUse(character.mana));
		}

		return null;
	}

	public void AddSkill (Skill skill)
	{
		skills.Add(skill);
	}

	public bool RemoveSkill (Skill skill)
	{
		return skills.Remove(skill);
	}

	IEnumerator SingleAttack (Skill skill, GameObject target)
	{
		if (target != null)
		{
			yield return StartCoroutine(MoveToTarget(skill, target));
		}

		yield return StartCoroutine(AttackWithSkill(skill, target));
		
		StopBehaviour();
	}

	/// <summary>
	/// Re-issues MoveToCell only when the target changes cell. If no path is found and the target
	/// is standing still, the whole behaviour is stopped; if it is moving, the loop waits for it to
	/// reach another cell.
	/// </summary>
	IEnumerator MoveToTarget (Skill skill, GameObject target)
	{
		Cell to = null;
		CharacterMovement2 targetMovement = target.GetComponent<CharacterMovement2>();
		while (true)
		{
			if (target == null || skill.InRange(transform.position, target))
				break;

			Cell targetCell = Dungeon.active.grid.WorldToCell(target.transform.position);
			if (to != targetCell)
			{
				to = targetCell;

				bool gotoCell = movement.MoveToCell(to);
				if (!gotoCell)
				{
					if (targetMovement == null || !targetMovement.IsMoving)
					{
						StopBehaviour();
					}
				}
			}
			
			yield return null;
		}
	}

	/**
	 * Coroutine -> tries to do a sticky attack on the target
	 */
	IEnumerator StickyAttacking ()
	{
		// Each pass waits for walking, turning and any running skill to finish, then either
		// attacks with an in-range skill or steps closer. A failed move waits 0.1 s before
		// retrying, so an unreachable target is not polled every frame.
		while (target != null && target.activeInHierarchy)
		{
			while (movement.IsMoving || movement.IsTurning)
			{
				yield return null;
			}

			while (IsUsingSkill())
			{
				yield return null;
			}

			if (target == null)
				break;

			Character ch = target.GetComponent<Character>();
			if (ch != null && ch.Is(Character.State.Dead))
				break;

			Skill skill = FindSkillInRange(Skill.Aggression.Offensive, target);
			if (skill != null)
			{
				yield return StartCoroutine(AttackWithSkill(skill, target));
			}
			else
			{
				if (intervalMovement && _curInterval >= 0f)
				{
					yield return new WaitForSeconds(_curInterval);
					// Zeroing the interval means later out-of-range passes wait no longer until
					// another cell is entered and re-arms it.
					_curInterval = 0f; //reset
				}
				
				bool moveTo = MoveUntilInRangeOfActiveSkill(target);
				if (!moveTo)
				{
					yield return new WaitForSeconds(0.1f);
				}
				else
				{
					yield return null;
				}
			}

		}
		
		StopBehaviour();
	}

	IEnumerator AttackWithSkill (Skill skill, GameObject target)
	{
		// Movement is fully stopped before currentSkill is set, so IsUsingSkill and
		// isBlockingAttack turn true only once the skill really starts.
		yield return StartCoroutine(StopPlayer());

		currentSkill = skill;
		skill.actor = this.gameObject;
		skill.target = target;
		skill.Use();

		if (OnUseSkill != null)
		{
			OnUseSkill(skill);
		}

		skill.Init();

		yield return StartCoroutine(skill.Perform());

		skill.DeInit();
		currentSkill = null;

		if (OnAfterUseSkill != null)
		{
			OnAfterUseSkill(skill);
		}
	}

	IEnumerator StopPlayer ()
	{
		if (movement == null || !movement.IsMoving)
			yield break;

		movement.Stop();

		while (movement.IsMoving)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Passive skills never set currentSkill, so they run alongside other skills and do not block
	/// them.
	/// </summary>
	IEnumerator UsePassiveSkill (Skill skill)
	{
		skill.actor = this.gameObject;
		skill.Use();
		
		if (OnUseSkill != null)
		{
			OnUseSkill(skill);
		}
		
		skill.Init();
		
		yield return StartCoroutine(skill.Perform());
		
		skill.DeInit();
	}
	
	/* ------ Queries ------ */

	public bool IsUsingSkill ()
	{
		return currentSkill != null;
	}

	public bool IsSkillInUse (Skill skill)
	{
		return currentSkill == skill;
	}

	public bool CanUseSkill (Skill skill, Character target)
	{
		if (skill == null || target == null)
			return false;

		if (IsSkillInUse(skill) || !skill.CanUse(character.mana))
			return false;

		return skill.InRange(transform.position, target);
	}

	void Update ()
	{
		for (int i = 0; i < skills.Count; ++i)
		{
			var skill = skills [i];
			skill.Update(); //update cooldown

			if (skill.type == Skill.Type.Passive && skill.CanUse(character.mana))
			{
				StartCoroutine(UsePassiveSkill(skill));
			}
		}
	}

	/// <summary>
	/// With now false, CanUse is skipped, so a skill that cannot be used yet still counts when its
	/// range reaches the target.
	/// </summary>
	public bool TargetInRange (Character character, bool now)
	{
		return skills.Any(s => s.aggr == Skill.Aggression.Offensive
				&& s.type == Skill.Type.Default
				&& (!now || s.CanUse(this.character.mana))
				&& s.InRange(transform.position, character));
	}

	public bool TargetInRange (Character character, Skill.Type type, bool now)
	{
		return skills.Any(s => s.aggr == Skill.Aggression.Offensive
		           && s.type == type
		           && (!now || s.CanUse(this.character.mana))
		           && s.InRange(transform.position, character));
	}

	public bool TargetInCombatRange (GameObject target)
	{
		var skills = this.skills.Where(s => s.aggr == Skill.Aggression.Offensive
		                               && s.type == Skill.Type.Default);
		
		if (skills.IsNullOrEmpty())
			return false;
		
		// If no usable skill reaches, the Offensive Default skill with the largest maxRange
		// decides, whether or not it can be used. Example: skills with maxRange 1 and 3, neither
		// usable, so only the range-3 skill's InRange is checked.
		if (skills.Any(s =>	s.CanUse(character.mana) && s.InRange(transform.position, target)))
			return true;
		
		Skill furthest = skills.MaxBy(s => s.maxRange);

		return furthest != null && furthest.InRange(transform.position, target);
	}
	
	public bool TargetInFront (GameObject target, float fov = 45f)
	{
		var direction = target.transform.position - transform.position;
		// Vector3.Angle already returns an unsigned angle of 0 to 180, and fov is a half-angle: 45
		// allows a 90 degree cone. The direction keeps its height difference.
		var dAngle = Vector3.Angle(transform.forward, direction);
		return Mathf.Abs(dAngle) <= fov;
	}
	
	/// <summary>
	/// Blocks only while idle, meaning no skill running and not moving or turning. Each usable
	/// defensive skill gets its own roll: Random.Range(0, 100) gives an integer 0 to 99, so a
	/// blockChance of 30 blocks on 0 to 29. The damage is changed in place through ref, and the
	/// first successful roll counters the attacker with that skill.
	/// </summary>
	void OnBlockCheckListener (Skill attack, ref Damage damage)
	{
		if (IsUsingSkill() || movement.IsMoving || movement.IsTurning)
			return;
		
		var skills = FindUsableSkills(Skill.Aggression.Defensive);
		foreach (var skill in skills)
		{
			if (!TargetInFront(attack.actor))
				continue;
			
			Attributes attr = character.GetAttributes();
			if (attr.blockChance > UnityEngine.Random.Range(0, 100))
			{
				damage.ReduceDamage(attr.blockAmount);
				damage.MakeBlocked();
				StartCoroutine(AttackWithSkill(skill, attack.actor));
				break;
			}
		}
	}
	
	bool MoveUntilInRangeOfActiveSkill (GameObject target, MovementArgs args = null)
	{
		// In range the character only turns to face the target and reports success; otherwise the
		// result of the path request is returned.
		if (TargetInCombatRange(target))
		{
			if (args != null)
			{
				args.Stop();
			}

			movement.Orient(target.transform.position);
		}
		else
		{
			Cell to = Dungeon.active.grid.WorldToCell(target.transform.position);
			return movement.MoveToCell(to);
		}

		return true;
	}
}
