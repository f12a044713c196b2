/*
 * Damages characters that touch a line that runs forward from this object, hitting each one at
 * most once per damageInterval. Awake reads the damage dice from the Trap_cnf configuration entry
 * named after the object. The memento methods are empty, so no trap state is saved or restored.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using DataStore2;
using DataStore;

public class CombineBehaviour : MonoBehaviour, Originator<ITrapData>
{
	public float speed;

	private InteractiveObject obj;
	private Dice dice;
	public float length = 3f;
	public float radius = 0.25f;
	public float damageInterval = 0.25f;

	private List<Character> damagedCharacters = new List<Character>();

	void Awake()
	{
		this.obj = GetComponent<InteractiveObject>();
		if (this.obj == null)
		{
			Debug.LogError("No interactive object component found!");
		}

		// Stripping "(Clone)" lets spawned copies find the same configuration entry as their
		// prefab.
		var q = Query.Create("Trap_cnf", name.Replace("(Clone)", string.Empty));
		this.dice = Dice.Parse(Configurations.FindValue<string>(q.Get("base")));
	}

	public void SetMemento(Memento<ITrapData> memento)
	{
	}

	public void CreateMemento(Memento<ITrapData> memento)
	{
	}

	void OnDisable()
	{
		// Emptying the cooldown list means no character stays excluded after the component is
		// enabled again.
		this.damagedCharacters.Clear();
	}

	void Update()
	{
		// This is a rough filter that keeps active characters within length of the start point and
		// not in cooldown. The query is deferred, so it runs once for Any and again for the loop.
		var characters =
			from c in Dungeon.active.Characters
			where c.gameObject.activeInHierarchy && (c.transform.position - this.transform.position).magnitude <= this.length && !damagedCharacters.Contains(c)
			select c;

		if (!characters.Any())
		{
			return;
		}

		var start = this.transform.position;
		var end = start + this.transform.forward * this.length;

		foreach (var character in characters)
		{
			var centerPos = character.transform.position;

			// The hit test works in the XZ plane and ignores height. For example, with the start
			// at the origin, forward along +z, length 3 and radius 0.25, a character at (0.2, 1,
			// 1.5) is 0.04 away squared, which is below 0.0625, so it is hit.
			Vector2 p1 = new Vector2(start.x, start.z);
			Vector2 p2 = new Vector2(end.x, end.z);
			Vector2 p3 = new Vector2(centerPos.x, centerPos.z);

			if (Utils.SqDistPointSegment(p1, p2, p3) < this.radius * this.radius)
			{
				StartCoroutine(DamageCharacter(character));
			}
		}
	}

	IEnumerator DamageCharacter(Character ch)
	{
		ch.TakeDamage(new Damage(this.dice.Roll(0), DamageType.Pure));

		// StartCoroutine runs this part at once, so the character is listed before Update's next
		// check and is skipped until the interval ends.
		this.damagedCharacters.Add(ch);
		yield return new WaitForSeconds(this.damageInterval);
		this.damagedCharacters.Remove(ch);
	}
}
