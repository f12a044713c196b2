/*
 * Runs the camp elevator exit. Using it disables the player's control, jumps the player in along a
 * curve, turns them, and shows a level-choice popup. Confirming pays a gold cost discounted by the
 * shop upgrade, resets the gathered stats, plays the drop animation and exits the dungeon to the
 * chosen level. Any other answer jumps the player back to the cell they came from and re-enables
 * control. A non-null player field marks a trip in progress and blocks further uses. fromCell
 * remembers the return cell, and the south neighbour serves as the fallback when it was never set.
 */
using UnityEngine;
using System.Collections;
using DataStore;
using DataStore2;
using DarkTonic.MasterAudio;
using Extensions;

public class CampExitBehaviour : MonoBehaviour
{
	private InteractiveObject obj;
	/// <summary>
	/// Set by JumpToElevator. It stays null when the player starts on the elevator, and
	/// JumpFromElevator then falls back to the south neighbour.
	/// </summary>
	private Cell fromCell;

	[SerializeField]
	private GameObject popupPrefab;

	public Animator holderAnimator;
	public Animator elevatorAnimator;

	public AnimationParameters jumpInTrigger = AnimationParameters.ElevatorEnterTrigger;
	public AnimationParameters jumpOutTrigger = AnimationParameters.ElevatorExitTrigger;
	public AnimationParameters dropTrigger = AnimationParameters.ElevatorCampDropTrigger;

	public AnimationCurve jumpInCurve;
	public AnimationCurve jumpOutCurve;
	/// <summary>
	/// Durations in seconds for the jump translations, each shaped by the matching curve.
	/// </summary>
	public float jumpInDuration;
	public float jumpOutDuration;

	/// <summary>
	/// Wait after the drop triggers fire, before the dungeon exits.
	/// </summary>
	public float dropDuration;

	//Tutorial Indicator
	public GameObject tutorialIndicatorPrefab;
	public Vector3 tutorialIndicatorOffset;

	private GameObject tutorialIndicator;

	//state
	private GameObject player;

	void Awake()
	{
		obj = GetComponent<InteractiveObject>();
		if (obj == null)
		{
			Debug.LogError("The object must have an InteractiveObject script attached!");
		}

		obj.AddToWorld(transform.position, true);
		obj.Owner.SetBlocked(true);

		if (holderAnimator == null)
		{
			Debug.LogError("No holder animator defined!");
		}

		if (elevatorAnimator == null)
		{
			Debug.LogError("No elevator animator defined!");
		}
	}

	void Start()
	{
		if (Dungeon.active.Player != null)
		{
			var playerCell = Dungeon.active.grid.WorldToCell(Dungeon.active.PlayerPosition);

			// A player who starts on the elevator gets the popup at once. Control is not disabled
			// here, yet cancelling still re-enables it after the jump out.
			if (playerCell == this.obj.Owner)
			{
				this.player = Dungeon.active.Player;
				var playerAnimator = this.player.GetComponent<Animator>();
				ShowPopup(playerAnimator);
			}
		}


		// The indicator is spawned only when the prefab is set and there are at most two heroes.
		if (this.tutorialIndicatorPrefab && DataStore.DB.Instance.GetHeroCount() <= 2)
		{
			// if elevator exists and there are not enough heroes
			this.tutorialIndicator = Instantiate(this.tutorialIndicatorPrefab, this.transform.position, Quaternion.identity);
			this.tutorialIndicator.transform.parent = this.transform;
			this.tutorialIndicator.transform.localPosition = this.tutorialIndicatorOffset;
			// Yaw of 135 degrees about the vertical axis, relative to the elevator.
			this.tutorialIndicator.transform.localRotation = Quaternion.Euler(0f, 135f, 0f);
		}
	}

	void OnEnable()
	{
		this.obj.OnUse += OnUseListener;
	}

	void OnDisable()
	{
		this.obj.OnUse -= OnUseListener;
		// The indicator is destroyed on disable, so re-enabling does not restore it.
		if (this.tutorialIndicator)
		{
			Destroy(this.tutorialIndicator);
			this.tutorialIndicator = null;
		}
	}

	bool OnUseListener(InteractiveObject obj, GameObject user)
	{
		// ignore if player is already on the way to exit
		if (this.player != null)
		{
			return false;
		}

		// The popup appears only after this coroutine finishes the jump and the turn.
		StartCoroutine(JumpToElevator());

		if (this.tutorialIndicator)
		{
			Destroy(this.tutorialIndicator);
			this.tutorialIndicator = null;
		}

		return true;
	}

	IEnumerator JumpToElevator()
	{
		this.player = Dungeon.active.Player;
		// Recorded before any movement, so a cancel can return the player to this cell.
		this.fromCell = Dungeon.active.grid.WorldToCell(player.transform.position);

		TogglePlayer(this.player, false);

		var playerAnimator = this.player.GetComponent<Animator>();
		if (playerAnimator == null)
		{
			Debug.LogError("No animator found from the player!");
		}

		elevatorAnimator.Set(this.jumpInTrigger);
		MasterAudio.PlaySound3DAtVector3(AudioParameters.HeroElevatorJump, transform.position);
		MasterAudio.PlaySound3DAtVector3(AudioParameters.ElevatorShake, transform.position);

		playerAnimator.Set(this.jumpInTrigger);
		// Yielding the nested coroutine waits until the translation onto the elevator ends.
		yield return StartCoroutine(Utils.TranslateGameObject(this.player, this.player.transform.position, this.transform.position, null, this.jumpInCurve, this.jumpInDuration));

		var movement = this.player.GetComponent<CharacterMovement2>();
		if (movement == null)
		{
			Debug.LogError("No movement found from the player!");
		}

		// Orients the player toward a point one unit along +x and -z from their position.
		var rot = new Vector3(1f, 0f, -1f);
		yield return StartCoroutine(movement.OrientCoroutine(this.player.transform.position + rot));

		ShowPopup(playerAnimator);
	}

	void ShowPopup(Animator animator)
	{
		int[] levels = Constants.LEVELS;

		int level = DungeonState.ddata.resources.levelUnlocked;

		// Discount based on upgrade level. +5% per upgrade level.
		int upgradeLevel = DungeonState.ddata.resources.upgrade(DataStore2.UpgradeType.Shop);

		DungeonInventory inventory = Dungeon.active.Inventory;
		// Gives a factor of 1 at upgrade level 1, falling 0.05 per level. At level 3 it is 0.9, so
		// 105 gold costs CeilToInt(94.5) = 95.
		float discount = 1f - (upgradeLevel - 1) * 0.05f;
		// The cost is a share of all the gold the player holds, not a fixed price.
		int cost = Mathf.CeilToInt(inventory.gold * discount);

		UIManager.Show(
			WindowType.Popup,
			this.popupPrefab,
			(args) =>
			{
				// args.data holds an index into levels, which maps it to the level number passed
				// to ChangeLevel.
				if (args.action == CloseActionArgs.Action.OK)
				{
					inventory.UseGold(cost);
					inventory.ResetGatheredStats();
					StartCoroutine(ChangeLevel(levels[(int) args.data]));
				}
				else
				{
					// Every non-OK action counts as a cancel and returns the player to fromCell.
					StartCoroutine(JumpFromElevator());
				}
			},
			levels,
			level,
			Mathf.RoundToInt(discount * 100)
		);
	}

	public void ElevatorJump()
	{
		// Works only when the player stands on the elevator's own cell; it then disables control
		// and jumps them out.
		if (Dungeon.active.Player == null)
		{
			return;
		}

		var playerCell = Dungeon.active.grid.WorldToCell(Dungeon.active.PlayerPosition);
		var elevatorCell = Dungeon.active.grid.WorldToCell(transform.position);
		if (playerCell != elevatorCell)
		{
			return;
		}

		this.player = Dungeon.active.Player;

		TogglePlayer(this.player, false);
		StartCoroutine(JumpFromElevator());
	}

	public IEnumerator JumpFromElevator(GameObject newPlayer = null)
	{
		// newPlayer is used only when no trip is already tracking a player.
		if (this.player == null)
		{
			this.player = newPlayer;
		}

		if (this.player == null)
		{
			Debug.LogError("No player assigned to CampExitBehaviour!");
		}

		var playerAnimator = this.player.GetComponent<Animator>();
		if (playerAnimator == null)
		{
			Debug.LogError("No animator found from player!");
		}
		
		if (this.fromCell == null)
		{
			this.fromCell = this.obj.Owner.GetNeighbor(NeighborMask.South);
			if (this.fromCell == null)
			{
				Debug.LogError("Camp exit - southern fallback is null!");
				this.fromCell = this.obj.Owner;
			}
		}
		
		var dir = this.fromCell.ToWorld() - this.player.transform.position;
		// Faces the player toward the landing cell before the jump.
		this.player.transform.rotation = Quaternion.LookRotation(dir);

		MasterAudio.PlaySound3DAtVector3(AudioParameters.HeroElevatorJump, transform.position);

		playerAnimator.Set(this.jumpOutTrigger);
		yield return StartCoroutine(Utils.TranslateGameObject(this.player, this.player.transform.position, this.fromCell.ToWorld(), null, this.jumpOutCurve, this.jumpOutDuration));
		TogglePlayer(this.player, true);
		// Clearing player lets the elevator accept the next use.
		this.player = null;
	}

	IEnumerator ChangeLevel(int level)
	{
		if (this.player == null)
		{
			Debug.LogError("No player assigned to CampExitBehaviour!");
		}

		var playerAnimator = this.player.GetComponent<Animator>();
		if (playerAnimator == null)
		{
			Debug.LogError("No animator found from player!");
		}

		playerAnimator.Set(this.dropTrigger);
		this.holderAnimator.Set(this.dropTrigger);
		this.elevatorAnimator.Set(this.dropTrigger);
		MasterAudio.PlaySound3DAtVector3(AudioParameters.ElevatorLiftoff, transform.position);

		// The exit happens only after dropDuration, so the drop animations and liftoff sound play
		// first.
		yield return new WaitForSeconds(this.dropDuration);
		Dungeon.active.ExitDungeon(level);
	}

	/// <summary>
	/// Control is switched by enabling or disabling the player's CharacterBehaviour component.
	/// </summary>
	private static void TogglePlayer(GameObject player, bool enabled)
	{
		var chBhv = player.GetComponent<CharacterBehaviour>();
		chBhv.enabled = enabled;
	}
}
