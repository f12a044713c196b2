/*
 * Fires a straight beam from a named joint of the actor and damages characters along it for
 * attackDuration seconds. Init puts a helper object ahead of the actor and parents it to the
 * joint, so the joint-to-helper segment follows the joint's motion. After the delay, a coroutine
 * on the CombatBehaviour tests every dungeon character against that segment each frame. Characters
 * inside take damage, and a per-character cooldown list stops repeat hits.
 */
using System.Collections;
using Extensions;
using UnityEngine;

public class CapelingAAttack : SingleTargetAttack
{
	private CombatBehaviour combat;
	public string effectTransform;
	public string damageTransform;

	public float damageInterval = 0.5f;
	
	public float attackDuration = 0.71456f;
	private GameObject laserHelper;
	private Transform damageJoint;
	private System.Collections.Generic.List<Character> damagedCharacters;
	
	public override void Init()
	{
		base.Init();
		combat = actor.GetComponent<CombatBehaviour>();
		if (combat == null)
		{
			Debug.LogError("No combat component attached!");
		}

		damageJoint = actor.transform.Find(damageTransform);
		if (damageJoint == null)
		{
			damageJoint = actor.transform;
		}
		
		laserHelper = new GameObject("LaserHelper");
		// The helper sits maxRange + 0.5 ahead of the actor, which sets the beam's length.
		laserHelper.transform.position = actor.transform.position + actor.transform.forward * (maxRange + 0.5f);
		laserHelper.transform.parent = damageJoint;
		
		damagedCharacters = new System.Collections.Generic.List<Character>();
	}
	
	public override void DeInit()
	{
		if (laserHelper != null)
		{
			Destroy(laserHelper);
		}
		
		damagedCharacters.Clear();
		damagedCharacters = null;
	}

	protected override bool OnPreDelay()
	{
		if (animator != null)
		{
			animator.Set(animationTrigger);
		}

		return true;
	}
		
	protected override bool OnPostDelay()
	{
		combat.StartCoroutine(Laser(attackDuration));

		return true;
	}	

	IEnumerator Laser(float duration)
	{
		float elapsed = 0f;
		
		while (elapsed < duration)
		{
			foreach (Character ch in Dungeon.active.Characters)
			{
				if (ch == character || damagedCharacters.Contains(ch))
				{
					continue;
				}

				Vector3 p0 = damageJoint.position;
				Vector3 p1 = laserHelper.transform.position;
				Vector3 p2 = ch.transform.position;
				
				p1.y = 0f;
				
				// Squared distance in the XZ plane from the character to the beam segment,
				// compared with the squared hitAreaRadius so no square root is needed.
				var sqDist = Utils.SqDistPointSegment(new Vector2(p0.x, p0.z), new Vector2(p1.x, p1.z), new Vector2(p2.x, p2.z));

				if (sqDist < hitAreaRadius * hitAreaRadius)
				{
					combat.StartCoroutine(DamageCharacter(ch, damageInterval));
				}
			}

			yield return null;
			elapsed += Time.deltaTime;	
		}
	}
	
	protected override void InitEffect(SkillEffect effect, GameObject target = null)
	{
		base.InitEffect(effect, target);
		FlameBreathEffect flameEffect = effect as FlameBreathEffect;
		if (flameEffect != null)
		{
			flameEffect.effectTransform = effectTransform;
		}
	}

	/// <summary>
	/// Keeps the character in damagedCharacters for removeDelay seconds, so the beam hits it at
	/// most once per interval. With the defaults, a character that stays in the beam is hit at the
	/// start and again about 0.5 s later. The null checks cover DeInit having dropped the list
	/// during the wait.
	/// </summary>
	IEnumerator DamageCharacter(Character ch, float removeDelay)
	{
		if (damagedCharacters == null)
		{
			yield break;
		}
		
		damagedCharacters.Add(ch);
		DamageVictim(ch, GetDamage());

		yield return new WaitForSeconds(removeDelay);

		if (damagedCharacters != null && ch != null)
		{
			damagedCharacters.Remove(ch);
		}
	}
}
