/*
 * Enemy-side glue for a Character that also has an AutomaticBehaviour and a CombatBehaviour. While
 * enabled, the enemy is registered with the active Dungeon as an interactive object, and damage
 * and death events from Character are handled here. A saved memento restores the champion flag and
 * then loads stats from the "Enemy_cnf" configuration by the saved name, so SetMemento must come
 * after Awake. On death it throws XP, stops combat, updates kill statistics and throws gold,
 * items, a gem and a special item to the ground.
 */
using System.Collections.Generic;
using DataStore2;
using I2.Loc;
using UnityEngine;

public class EnemyBehaviour : UsableObject, DataStore.Originator<IEnemyData>, IDisable, IIndicatorOffset
{
	private AutomaticBehaviour auto;
	private Character character;
	private CombatBehaviour combat;

	private int xp;
	private int goldValue;
	private bool champion;
	private bool disabled;

	/// <summary>
	/// Built once by GetEffect and reused on every later call.
	/// </summary>
	private Effect _cached_effect;
	private float dropChance;
	public bool overrideIndicatorCOG;
	public float indicatorHeightOffset;

	public Vector3 indicatorScale = new Vector3(0.8f, 0.8f, 0.8f);
	public LootTable<LTGameObject> lootTableItems;
	public LootTable<LTGameObject> lootTableGold;
	public bool boss;

	private Attributes attributes = new Attributes();
	
	void Awake ()
	{
		auto = GetComponent<AutomaticBehaviour>();
		if (auto == null)
			Debug.LogError("No automatic behaviour script!");
		
		character = GetComponent<Character>();
		if (character == null)
			Debug.LogError("No character script!");
		
		combat = GetComponent<CombatBehaviour>();
		if (combat == null)
			Debug.LogError("No combat behaviour script!");
		
		SetUsableType(ConsumableType.None | ConsumableType.Enemy | ConsumableType.JustEnemies);
	}

	void Start ()
	{
		auto.enabled = true;
	}

	void OnEnable ()
	{
		Dungeon.active.AddInteractive(this);
		Dungeon.active.SetInteractiveActive(this, true);
		
		character.OnCharacterTakeDamage += OnCharacterTakeDamageListener;
		character.OnCharacterDeath += OnCharacterDeathListener;
	}
	
	void OnDisable ()
	{
		character.OnCharacterDeath -= OnCharacterDeathListener;
		character.OnCharacterTakeDamage -= OnCharacterTakeDamageListener;

		Dungeon.active.SetInteractiveActive(this, false);
		Dungeon.active.RemoveInteractive(this);
	}

	public void SetMemento (DataStore.Memento<IEnemyData> memento)
	{
		var edata = memento.GetState() as IEnemyData;
		champion = edata.champion;

		UpdateBaseStats(edata);
	}

	public void CreateMemento (DataStore.Memento<IEnemyData> memento)
	{
		var edata = memento.GetState() as IEnemyData;

		// Only a position inside the grid is saved; otherwise the memento keeps its earlier x and
		// y.
		var cell = Dungeon.active.grid.WorldToCell(transform.position);
		if (cell != null)
		{
			edata.x = cell.Col;
			edata.y = cell.Row;
		}
		
		edata.champion = champion;

		memento.SetState(edata);
	}
	
	void UpdateBaseStats (IEnemyData edata)
	{
		var query = Query.Create("Enemy_cnf", edata.name);
		xp = Configurations.FindValue<int>(query.Get("xp_value"));
		goldValue = Configurations.FindValue<int>(query.Get("gold_value"));
		
		attributes.hitpoints = Configurations.FindValue<int>(query.Get("health"));
		attributes.damage = Dice.Pack(Configurations.FindValue<string>(query.Get("damage")));
		// Speed is stored as a rounded hundredfold integer: a configured 1.25 becomes 125.
		attributes.speed = Mathf.RoundToInt(100f * Configurations.FindValue<float>(query.Get("speed")));

		character.attackDelay = Configurations.FindValue<float>(query.Get("atk_delay"));

		// GetEffect reads attributes, so this must follow the assignments above.
		character.AddEffect(GetEffect());
		character.name = Configurations.FindValue<string>(query.Get("name"));

		float moveInt = Configurations.FindValue<float>(query.Get("move_delay"));
		combat.SetIntervalMovement(moveInt);
		// The attack delay becomes the cooldown of the Offensive Default skills, which spaces out
		// attacks.
		combat.SetSkillCooldowns(Skill.Aggression.Offensive, character.attackDelay);

		dropChance = Configurations.FindValue<float>(query.Get("drop_chance"));
	}

	private Effect GetEffect ()
	{
		if (_cached_effect != null)
			return _cached_effect;

		_cached_effect = new Effect();

		var mods = attributes.ToModifier();
		foreach (var mod in mods)
		{
			_cached_effect.Add(mod);
		}

		return _cached_effect;
	}

	void OnCharacterTakeDamageListener (Damage damage)
	{
		if (damage.IsBlocked)
		{
			ScrollingCombatText.Show(transform.position, CombatMessageType.Blocked);
		}
		else if (damage.IsCritical)
		{
			ScrollingCombatText.Show(transform.position, CombatMessageType.Critical, damage.Total);
		}
		else
		{
			ScrollingCombatText.Show(transform.position, CombatMessageType.Damage, damage.Total);
		}
	}
	
	void OnCharacterDeathListener ()
	{
		Dungeon.active.ThrowXP(xp, transform.position);
		auto.enabled = false;

		if (combat != null)
			combat.StopBehaviour();

		// adding the count of the monsters killed
		var data = DungeonState.ddata.resources as IResourceData;

		// Strips the "(Clone)" suffix Unity adds to instantiated objects, so statistics are keyed
		// by the prefab name.
		var name = base.name.Replace("(Clone)", string.Empty);
		data.addEnemyStats(name);

		// A first kill of this kind shows the statue message; otherwise a message appears when the
		// reward count exactly reaches its limit.
		if (data.getEnemyStats(name) == 1)
		{
			UIManager.Show(WindowType.TopInfo, ScriptLocalization.phrases.statue_unlocked);
		}
		else if (data.getEnemyRewardCount(name) == data.getEnemyRewardLimit(name))
		{
			UIManager.Show(WindowType.TopInfo, ScriptLocalization.phrases.reward_unlocked);
		}

		// Returning here also skips the item, gem and special drops, so an enemy without gold
		// value drops nothing.
		if (goldValue <= 0)
			return;

		Dungeon.active.ThrowLoot(lootTableGold,
		                         lt => lt.QueryCost(goldValue, 10),
		                         transform.position,
		                         false);
		
		// Example: a dropChance of 0.25 throws an item when the draw is below 0.25.
		if (dropChance > PseudoRandom._instance.NextFloat())
		{
			Dungeon.active.ThrowLoot(lootTableItems, 
			                         lt => lt.Query(1, 1, Dungeon.active.throwCache),
			                         transform.position,
										true);
		}

        // drop gem
        int dungeonLevel = DungeonState.ddata.level;
        int loLevelRange = data.levelUnlocked;
        bool dropGem = false;
        // A boss at or above the unlocked level always drops a gem and raises gathered_level to
        // the next level.
        if (dungeonLevel >= loLevelRange && boss) {
            dropGem = true;
			DungeonState.ddata.resources.gathered_level = dungeonLevel + 1;
        } else { 
            int loGemRange = 0;
			// Finds the last LEVELS entry before the first one above levelUnlocked. Example: with
			// LEVELS {1, 5, 10} and levelUnlocked 7, loGemRange is 5, so dungeon level 6 gets the
			// gem roll and level 4 does not. If the first entry is already higher, the floor stays
			// 0.
			for (int i = 0; i < Constants.LEVELS.Length; ++i) {
				if (Constants.LEVELS[i] > loLevelRange) {
					break;
				}

                loGemRange = Constants.LEVELS[i];	
			}

            dropGem = dungeonLevel >= loGemRange && SheetUtils.gemsChance() > PseudoRandom._instance.NextFloat();
        }

		if (dropGem)
		{
			List<GameObject> drop;
			Dungeon.active.CreateGems(1, out drop);

			foreach (var gem in drop)
			{
				gem.transform.position = transform.position;
				var io = gem.GetComponent<InteractiveObject>();
				Dungeon.active.ThrowToGround(io); //drop
			}
		}

		//Drop Special
		string droppable = SheetUtils.GetSpecialDroppable();
		// A non-null name from SheetUtils creates that item at the enemy's position.
		if (droppable != null)
		{
			GameObject item;
			Dungeon.active.CreateItem(droppable, out item);
			item.transform.position = transform.position;
			var itemObject = item.GetComponent<InteractiveObject>();
			Dungeon.active.ThrowToGround(itemObject); //drop
		}
	}

    public bool IsDisabled()
    {
        return disabled;
    }

    /// <summary>
    /// The flag makes repeated calls do nothing. Stopping combat also ends its coroutines; Enable
    /// only switches the automatic behaviour back on.
    /// </summary>
    public void Disable()
    {
        if (disabled)
            return;

        disabled = true;
        auto.enabled = false;

        var movement = GetComponent<CharacterMovement2>();
        if (movement != null) movement.Stop();

        if (combat != null) combat.StopBehaviour();
    }

    public void Enable()
    {
        if (!disabled)
            return;

        disabled = false;
        auto.enabled = true;
    }

	public float GetHeightOffset ()
	{
		return indicatorHeightOffset;
	}

	public Vector3 GetScale ()
	{
		return indicatorScale;
	}

	public bool OverrideCOG ()
	{
		return overrideIndicatorCOG;
	}
}
