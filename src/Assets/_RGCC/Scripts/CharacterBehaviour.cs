/*
 * Turns player targets into one TargetAction at a time, and drives the hero's feedback (combat
 * text, sounds, animator, camera, death effects) from events on the character, movement, loadout
 * and dungeon. SetTarget builds a PositionAction, InteractiveObjectAction or CombatAction from the
 * target type, inits it, and performs it unless the hero is disabled. Each action later ends
 * itself through ClearAction. Disable stops everything but keeps the target stored, so Enable can
 * perform it again. Awake must find the components first: OnEnable uses movement, character,
 * loadout and animator with no null checks, and OnDisable undoes each subscription OnEnable makes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using UnityEngine;
using MoreLinq;
using DarkTonic.MasterAudio;

public class CharacterBehaviour : UsableObject, DataStore.Originator<DataStore2.IHeroData>, IDisable {
    /// <summary>
    /// The single current action. SetTarget replaces it and ClearAction sets it back to null.
    /// </summary>
    private TargetAction targetAction;
    /// <summary>
    /// While true, SetTarget still stores and inits an action but does not perform it.
    /// </summary>
    private bool disabled;

    private Character character;
    private CharacterMovement2 movement;
    private CombatBehaviour combat;
    private TriggerBehaviour trigger;
    private CharacterLoadout loadout;

    private Animator animator;

    private List<ActionBehaviour> actions = new List<ActionBehaviour>();

    public GameObject deathPuffPrefab; // puff that kicks before he dies
    public GameObject deathEffectPrefab;
    public GameObject targetReachedPrefab;

    public bool triggerOnEnter = true;

    /// <summary>
    /// Written into and read from the memento, and also returned as the answer to the character's
    /// immunity check.
    /// </summary>
    private bool champion = false;
    public bool Champion {
        get {
            return this.champion;
        }
        set {
            this.champion = value;
        }
    }

    public float deathPuffDelay = 0.4f; // delay between death and puff appearing
    public float deathEffectDelay = 2.5f; // delay between death and particle appearing
    public string deathPuffSpawnJoint = "hips_jnt/spine_jnt/neck_jnt/helmet_jnt";

    AudioParameters startMoveAudio = AudioParameters.HeroEffort;
    /// <summary>
    /// Chance, from 0 to 1, that starting a move plays startMoveAudio.
    /// </summary>
    float moveEffortSoundChance = 0.6f;

    #region DataStore.Originator

    public void SetMemento(DataStore.Memento<DataStore2.IHeroData> memento) {
        var state = memento.GetState();

        // A negative stored orientation counts as unset and gives a default yaw of 135 degrees.
        // For example, -1 gives 135 and 90 gives 90.
        if (state.orientation < 0) {
            transform.rotation = Quaternion.Euler(Vector3.up * 135);
        } else {
            transform.rotation = Quaternion.Euler(Vector3.up * state.orientation);
        }

        champion = state.champion;
    }

    public void CreateMemento(DataStore.Memento<DataStore2.IHeroData> memento) {
        var state = memento.GetState();

        // WorldToCell can give null off the grid. Then x, y and orientation keep whatever the
        // state already held, but champion is still written.
        Cell nearestCell = Dungeon.active.grid.WorldToCell(transform.position);

        if (nearestCell != null) {
            state.x = nearestCell.Col;
            state.y = nearestCell.Row;
            // eulerAngles.y lies in 0..360, so the stored value is 0..360 and never negative. It
            // is therefore never mistaken for the unset marker on restore.
            state.orientation = Mathf.RoundToInt(transform.rotation.eulerAngles.y);
        }

        state.champion = champion;

        memento.SetState(state);
    }

    #endregion

    #region Action Management

    /// <summary>
    /// Returns false when the component is not enabled, while a blocking attack is running, for
    /// doors and breakables, and for any target type with no matching action. Otherwise it returns
    /// true, even when the action is only stored because the hero is disabled.
    /// </summary>
    public bool SetTarget(Target target) {
        if (!enabled) return false;

        // while attacking ignore set attack commands, but allow any others
        if (combat.IsAttacking && combat.isBlockingAttack) return false;

        // don't allow blocking doors
        if(target.Type == Target.TargetType.InteractiveObject) {
            var interactive = target.asInteractiveObj();
            if(interactive != null && interactive.GetComponent<DoorBehaviour>() != null) {
                return false;
            }

            // breakable obstacles aren't usable with objects
            // breakable must be treated as a cell, and should be treated with combat action (breaking)
            if (interactive != null && interactive.GetComponent<BreakableObstacleBehaviour>()) return false;

            // traps use positional action, and once triggered go on cool-down, but they're still set
            // with this arrangement setting triggers leads to subsequent combat action if target is red
            // however setting a target with combat skill hold will not use trigger
            if (interactive != null && (interactive.GetComponent<BearTrapBehaviour>() || interactive.GetComponent<ProximityTrapBehaviour>())) {
                // A trap becomes a plain position target at the trap's position, so the hero walks
                // onto its cell and no object action is used.
                target = new Target(target.position);
            }
        }

        if (targetAction != null) {
            // The old action is DeInit'd first, so its indicator and event hooks are removed
            // before the new one subscribes.
            ClearAction(targetAction);
        }

        TargetAction action = null;

        switch (target.Type) {
            case Target.TargetType.InteractiveObject:
                action = new InteractiveObjectAction();
                break;
            case Target.TargetType.Position:
                action = new PositionAction();
                // A null argument matches no registered behaviour, so movement and every behaviour
                // (combat, trigger) are stopped before the new action starts.
                ActionPerformed(null);
                break;
            case Target.TargetType.Character:
                action = new CombatAction();
                ActionPerformed(null);
                break;
        }

        // exit if action could not be created
        if (action == null) return false;

        targetAction = action;
        targetAction.Init(cb: this, target: target);

        // When disabled, the action is kept and its indicator shown. Enable later calls SetTarget
        // with this target to perform it.
        if (disabled) return true;

        targetAction.Perform();

        return true;
    }

    /// <summary>
    /// A mismatch is only logged, and the current action is DeInit'd anyway. Callers must make sure
    /// an action is set, since this.targetAction is used without a null check.
    /// </summary>
    public void ClearAction(TargetAction targetAction) {
        if (this.targetAction != targetAction) {
            Debug.LogError("TargetActions do not match!");
        }

        this.targetAction.DeInit();
        this.targetAction = null;
    }

    public void StopAction() {
        if (targetAction == null) return;
        ClearAction(targetAction);
    }

    public Target GetTarget() {
        if (targetAction != null) {
            return targetAction.target;
        }

        // Returns default(Target) when no action is set.
        return default(Target);
    }

    #endregion

    #region IDisable

    public bool IsDisabled() {
        return disabled;
    }

    /// <summary>
    /// Order matters. StopAction DeInits the action first, so CombatAction's hook on combat's stop
    /// event is removed before combat.StopBehaviour fires it. The last SetTarget then runs with
    /// disabled already true, so it only stores the target.
    /// </summary>
    public void Disable() {
        disabled = true;

        // save target, so that it can be set after enabling, as it may not be enough information to enable
        var savedAction = targetAction;

        StopAction();

        if (combat != null) {
            combat.StopBehaviour();
        }

        if (trigger != null) {
            trigger.StopBehaviour();
        }

        movement.Stop();

        if (savedAction != null) {
            SetTarget(savedAction.target);
        }
    }

    public void Enable() {
        disabled = false;

        if (targetAction != null) {
            // SetTarget builds a fresh action from the stored target, and this time it performs it
            // because disabled is now false.
            SetTarget(targetAction.target);
        }
    }

    #endregion

    /// <summary>
    /// Only combat and trigger are optional. Every other use of them null-checks them, so a missing
    /// one is a warning, while the other components are errors.
    /// </summary>
    void Awake() {
        character = GetComponent<Character>();
        if (character == null) {
            Debug.LogError("No character attached to object!");
        }

        movement = GetComponent<CharacterMovement2>();
        if (movement == null) {
            Debug.LogError("No movement attached to object!");
        }

        combat = GetComponent<CombatBehaviour>();
        if (combat == null) {
            Debug.LogWarning("No combat behaviour script!");
        }

        trigger = GetComponent<TriggerBehaviour>();
        if (trigger == null) {
            Debug.LogWarning("No trigger behaviour script!");
        }

        animator = GetComponent<Animator>();
        if (animator == null) {
            Debug.LogError("No animator attached to object!");
        }

        loadout = GetComponent<CharacterLoadout>();
        if (loadout == null) {
            Debug.LogError("No loadout attached to object!");
        }

        SetUsableType(ConsumableType.Potion);
    }

    void OnEnable() {
        movement.OnCellEntered += OnCellEnteredListener;

        // Registers a behaviour for start and stop events and adds it to actions, the list
        // ActionPerformed walks.
        Action<ActionBehaviour> addAction = action => {
            action.OnStartBehaviour += OnStartBehaviourListener;
            action.OnStopBehaviour += OnStopBehaviourListener;
            actions.Add(action);
        };

        if (combat != null) {
            addAction(combat);
        }

        if (trigger != null) {
            addAction(trigger);
        }

        character.OnImmunityCheck += OnCharacterImmunityCheckListener;
        character.OnCharacterTakeDamage += OnCharacterTakeDamageListener;
        character.OnCharacterHeal += OnCharacterHealListener;
        character.OnCharacterUseMana += OnCharacterUseManaListener;
        character.OnCharacterReplenishMana += OnCharacterReplenishManaListener;
        character.OnCharacterDeath += OnCharacterDeathListener;
        character.OnBlockCheck += OnBlockCheckListener;

        movement.OnStartMove += OnStartMoveListener;

        // A character that is already dead when enabled goes straight to the KO pose.
        if (character.Is(Character.State.Dead)) {
            animator.Set(AnimationParameters.KOTrigger);
        }

        loadout.OnEquip += OnEquipListener;
        loadout.OnUnequip += OnUnequipListener;

        Dungeon.active.AddInteractive(this);
        Dungeon.active.SetInteractiveActive(this, true);

        Dungeon.active.OnCharacterAdded += OnCharacterAddedListener;
        Dungeon.active.OnCharacterRemoved += OnCharacterRemovedListener;
        // OnCharacterAdded only reports characters added later, so those already present are
        // hooked here by hand.
        foreach (var ch in Dungeon.active.Characters) {
            OnCharacterAddedListener(ch);
        }
    }

    void OnDisable() {
        Dungeon.active.SetInteractiveActive(this, false);
        Dungeon.active.RemoveInteractive(this);

        movement.OnCellEntered -= OnCellEnteredListener;

        Action<ActionBehaviour> removeAction = action => {
            action.OnStartBehaviour -= OnStartBehaviourListener;
            action.OnStopBehaviour -= OnStopBehaviourListener;
            actions.Remove(action);
        };

        if (trigger != null) {
            removeAction(trigger);
        }

        if (combat != null) {
            removeAction(combat);
        }

        character.OnCharacterDeath -= OnCharacterDeathListener;
        character.OnImmunityCheck -= OnCharacterImmunityCheckListener;
        character.OnCharacterTakeDamage -= OnCharacterTakeDamageListener;
        character.OnCharacterHeal -= OnCharacterHealListener;
        character.OnCharacterUseMana -= OnCharacterUseManaListener;
        character.OnCharacterReplenishMana -= OnCharacterReplenishManaListener;
        character.OnBlockCheck -= OnBlockCheckListener;

        movement.OnStartMove -= OnStartMoveListener;

        loadout.OnEquip -= OnEquipListener;
        loadout.OnUnequip -= OnUnequipListener;

        Dungeon.active.OnCharacterAdded -= OnCharacterAddedListener;
        Dungeon.active.OnCharacterRemoved -= OnCharacterRemovedListener;
        // Runs the remove listener for every present character so that enemy-death hooks are
        // detached.
        foreach (var ch in Dungeon.active.Characters) {
            OnCharacterRemovedListener(ch);
        }
    }

    /// <summary>
    /// Tries each usable defensive activated skill in turn, and only if the attacker is in front.
    /// Random.Range(0, 100) gives 0..99, so a blockChance of 25 blocks on rolls 0..24. Each skill
    /// rolls again, so with two skills there are two chances. damage is passed by ref, so the
    /// reduction reaches the caller. The first success ends the loop.
    /// </summary>
    void OnBlockCheckListener(Skill attack, ref Damage damage) {
        foreach (Skill skill in combat.FindUsableSkills(Skill.Aggression.Defensive, Skill.Type.Activated)) {
            if (!combat.TargetInFront(attack.actor)) continue;

            var attr = character.GetAttributes();
            if (attr.blockChance > UnityEngine.Random.Range(0, 100)) {
                damage.ReduceDamage(attr.blockAmount);
                damage.MakeBlocked();
                skill.actor = gameObject;
                skill.Use();
                Dungeon.active.UseSkill(skill);

                break;
            }
        }
    }

    void OnCharacterDeathListener() {
        // disable component
        Disable();

        // Disable stored the target again. Clearing it here means no action is left to resume
        // after death.
        if (targetAction != null) {
            ClearAction(targetAction);
        }

        StartCoroutine(DeathAnimation());

        animator.Set(AnimationParameters.KOTrigger);
        animator.Set(AnimationParameters.KOABool, true);

        // Disabling movement stops further movement and cell-entered triggers from this hero.
        movement.enabled = false;

        WalkParticles particlesComponent = GetComponent<WalkParticles>();
        if (particlesComponent != null) particlesComponent.enabled = false;

        // particle effects
        if (deathEffectPrefab != null) {
            StartCoroutine(CreateEffect(deathEffectPrefab, deathEffectDelay, transform.position, transform.rotation));
        }

        if (deathPuffPrefab != null) {
            StartCoroutine(CreateEffect(deathPuffPrefab, deathPuffDelay, transform.position, transform.rotation));
        }

        // The tint starts together with the puff, after deathPuffDelay.
        StartCoroutine(RigorMortis(delay: deathPuffDelay));

        MasterAudio.PlaySound3DAtVector3(AudioParameters.HeroHurt, transform.position);

        // focus on heroes
        CameraMovementDungeon cameraMovement = Camera.main.GetComponent<CameraMovementDungeon>();
        if (cameraMovement != null) {
            cameraMovement.Focus(transform.position, Vector2.zero, 0.25f);
        }
    }

    /// <summary>
    /// Sets the KO trigger again every frame and only stops if the animator is gone. Otherwise it
    /// runs for as long as the object keeps its coroutines.
    /// </summary>
    IEnumerator DeathAnimation() {
        while (true) {
            if (animator == null) break;

            // hack: UMA overrides value when changing gear
            animator.Set(AnimationParameters.KOTrigger);
            yield return null;
        }
    }

    bool OnCharacterImmunityCheckListener() {
        return champion;
    }

    void OnCharacterTakeDamageListener(Damage damage) {
        // A blocked hit shows only the block message. Otherwise a resisted hit shows a RESISTED!
        // line before the damage number.
        if (damage.IsBlocked) {
            ScrollingCombatText.Show(transform.position, CombatMessageType.Blocked);
        } else {
            if (damage.IsResisted) {
                ScrollingCombatText.Show(transform.position, CombatMessageType.Message, string.Format("{0}!", I2.Loc.ScriptLocalization.terms.resisted.ToUpper()));
            }

            ScrollingCombatText.Show(transform.position, CombatMessageType.DamageTaken, damage.Total);
        }
    }

    void OnCharacterHealListener(Damage damage) {
        ScrollingCombatText.Show(transform.position, CombatMessageType.Heal, damage.Total);
    }

    void OnCharacterUseManaListener(int amount) {
        ScrollingCombatText.Show(transform.position, CombatMessageType.ManaUse, amount);
    }

    void OnCharacterReplenishManaListener(int amount) {
        ScrollingCombatText.Show(transform.position, CombatMessageType.ManaReplenish, amount);
    }

    IEnumerator RigorMortis(float delay) {
        if (delay > 0) {
            yield return new WaitForSeconds(delay);
        }

        // perma keeps the darkened look after the 1.5 second fade.
        character.Tint(
            duration: 1.5f,
            flashCurve: AnimationCurve.Linear(0, 0, 1, 1),
            texColor: new Color(0.15f, 0.15f, 0.15f),
            tintColor: new Color(0.43f, 0.43f, 0.43f),
            perma: true
        );
    }

    IEnumerator CreateEffect(GameObject effect, float delay, Vector3 position, Quaternion rotation) {
        if (delay > 0) {
            yield return new WaitForSeconds(delay);
        }

        Instantiate(effect, position, rotation);
    }

    void OnCellEnteredListener(Cell cell, MovementArgs args) {
        // Only non-empty cells are triggered, and only when triggerOnEnter is set.
        if (triggerOnEnter && cell != null && !cell.IsEmpty) {
            cell.Trigger(gameObject);
        }
    }

    void OnStartMoveListener() {
        // A uniform roll in 0..1 under 0.6 plays the sound on about 60% of moves.
        if (UnityEngine.Random.Range(0f, 1f) < moveEffortSoundChance) {
            MasterAudio.PlaySound3DAtVector3(startMoveAudio, transform.position);
        }
    }

    void OnStopBehaviourListener(ActionBehaviour action) {
        // don't stop movement, if target is reached, keep moving
    }

    /// <summary>
    /// Starting one behaviour stops movement and all the other registered behaviours, so only one
    /// runs at a time.
    /// </summary>
    void OnStartBehaviourListener(ActionBehaviour action) {
        ActionPerformed(action);
    }

    void OnEquipListener(EquipBehaviour equipment) {
        if (equipment.equipmentType == EquipmentType.Shield) {
            animator.Set(AnimationParameters.ShieldEquippedBool, true);
        }
    }

    void OnUnequipListener(EquipBehaviour equipment) {
        if (equipment.equipmentType == EquipmentType.Shield) {
            animator.Set(AnimationParameters.ShieldEquippedBool, false);
        }
    }

    /// <summary>
    /// Only enemies are hooked, so only an enemy's death can reorient this hero.
    /// </summary>
    void OnCharacterAddedListener(Character ch) {
        if (ch.side == Character.Side.Enemies) {
            ch.OnCharacterDeath += OnEnemyDeathListener;
        }
    }

    void OnCharacterRemovedListener(Character ch) {
        if (ch.side == Character.Side.Enemies) {
            ch.OnCharacterDeath -= OnEnemyDeathListener;
        }
    }

    #region Private Methods

    void ActionPerformed(ActionBehaviour action) {
        movement.Stop();

        // The behaviour that just started is skipped. A null action skips none and stops them all.
        for (int i = 0; i < actions.Count; i++) {
            if (action == actions[i]) continue;

            actions[i].StopBehaviour();
        }
    }

    void OnEnemyDeathListener() {
        // don't reorient, when moving or turning
        if (movement.IsMoving || movement.IsTurning) return;

        // get next enemy
        var enemies = Dungeon.active.GetEnemies(character);
        if (!enemies.Any()) return;

        // orient to closest enemy
        var pos = transform.position;
        // Uses squared distance, which ranks enemies the same as true distance without a square
        // root.
        var closest = enemies.MinBy(e => (e.transform.position - pos).sqrMagnitude);
        if (closest != null) {
            movement.Orient(closest.transform.position);
        }
    }

    #endregion
}
