/*
 * Each action marks a target on screen and connects the hero to the component that carries it out.
 * Init shows an indicator and subscribes to that component's completion event. Perform starts the
 * work. DeInit hides the indicator and unsubscribes. Every subclass ends itself by calling
 * cb.ClearAction(this), which calls DeInit. DeInit uses fields set in Init, so it must only follow
 * Init.
 */
using System;
using UnityEngine;

public class TargetAction {
    public Target target;
    protected CharacterBehaviour cb;

    public virtual void Init(CharacterBehaviour cb, Target target) {
        this.cb = cb;
        this.target = target;

        Indicator.Show(target, IndicatorType.Object);
    }

    public virtual void DeInit() {
        Indicator.Hide(target);
    }

    public virtual void Perform() {

    }
}

public class PositionAction : TargetAction {
    private System.Action callback;
    private CharacterMovement2 movement;
    private IDisable cDisable;

    /// <summary>
    /// Does not call the base Init, so the Move indicator replaces the generic one.
    /// </summary>
    public override void Init(CharacterBehaviour cb, Target target) {
        this.cb = cb;
        this.target = target;

        Indicator.Show(target, IndicatorType.Move);

        movement = cb.GetComponent<CharacterMovement2>();
        cDisable = cb.GetComponent<IDisable>();

        callback = () => {
            // While disabled the action is kept rather than cleared, so Enable can resume it.
            if (!cDisable.IsDisabled()) {
                cb.ClearAction(this);
            }

            var targetCell = Dungeon.active.grid.WorldToCell(target.position);
            var currentCell = Dungeon.active.grid.WorldToCell(cb.transform.position);

            // When the stop lands on the target's cell, the reached marker is spawned there,
            // whether or not the action was cleared.
            if (targetCell == currentCell) {
                // show target reached indicator
                if (cb.targetReachedPrefab != null) {
                    UnityEngine.Object.Instantiate(cb.targetReachedPrefab, currentCell.ToWorld(), Quaternion.identity);
                }
            }
        };

        movement.OnStop += callback;
    }

    public override void DeInit() {
        base.DeInit();

        movement.OnStop -= callback;
    }

    public override void Perform() {
        var cell = Dungeon.active.grid.WorldToCell(target.position);

        // if movement cannot perform, we need to clear the action, otherwise it will stay indefinitely.
        if (!movement.MoveToCell(cell)) {
            cb.ClearAction(this);
            UIManager.Show(WindowType.TopInfo, I2.Loc.ScriptLocalization.phrases.blocked_route);
        }
    }
}

public class InteractiveObjectAction : TargetAction {
    private InteractiveObject interactive;
    private TriggerBehaviour trigger;
    private InteractiveObject.OnUseHandler callback;

    public override void Init(CharacterBehaviour cb, Target target) {
        this.cb = cb;
        this.target = target;

        trigger = cb.GetComponent<TriggerBehaviour>();
        interactive = target.asInteractiveObj();

        // The indicator type comes from the object's components: shop, then exit, otherwise floor.
        // interactive is used without a null check.
        if (interactive.GetComponent<ShoppyBehaviour>()) {
            Indicator.Show(target, IndicatorType.Shop);
        } else if (interactive.GetComponent<DungeonExitBehaviour>()) {
            Indicator.Show(target, IndicatorType.Exit);
        } else {
            Indicator.Show(target, IndicatorType.Floor);
        }

        // The first use of the object ends the action. The handler always returns false.
        callback = (o, user) => {
            cb.ClearAction(this);

            return false;
        };

        interactive.OnUse += callback;
    }

    public override void DeInit() {
        Indicator.Hide(target);
        interactive.OnUse -= callback;
    }

    public override void Perform() {
        trigger.Trigger(interactive);
    }
}

public class CombatAction : TargetAction {
    private Character character;
    private CombatBehaviour combat;

    private Action<Skill> skillCallback;
    private Action<ActionBehaviour> combatCallback;

    public override void Init(CharacterBehaviour cb, Target target) {
        this.cb = cb;
        this.target = target;

        character = cb.GetComponent<Character>();
        combat = cb.GetComponent<CombatBehaviour>();

        Indicator.Show(target, IndicatorType.Floor);

        // Either a skill being used or the combat behaviour stopping ends the action.
        skillCallback = (skill) => {
            cb.ClearAction(this);
        };

        combat.OnAfterUseSkill += skillCallback;

        combatCallback = (action) => {
            // if combat action stopped, stop targeted action also
            cb.ClearAction(this);
        };

        combat.OnStopBehaviour += combatCallback;
    }

    public override void DeInit() {
        Indicator.Hide(target);

        combat.OnAfterUseSkill -= skillCallback;
        combat.OnStopBehaviour -= combatCallback;
    }

    public override void Perform() {
        var attr = character.GetAttributes();

        // Random.Range(1, 101) gives 1..100, so a criticalChance of 30 crits on rolls 1..30, which
        // is 30%. The crit is used only if a usable critical skill exists; otherwise a default
        // attack is made.
        if (attr.criticalChance >= UnityEngine.Random.Range(1, 101) && combat.FindUsableSkill(Skill.Aggression.Offensive, Skill.Type.Critical) != null) {
            combat.SingleAttack(target.asGameObject(), Skill.Aggression.Offensive, Skill.Type.Critical, true);
        } else {
            combat.SingleAttack(target.asGameObject(), Skill.Aggression.Offensive, Skill.Type.Default, false);
        }
    }
}
