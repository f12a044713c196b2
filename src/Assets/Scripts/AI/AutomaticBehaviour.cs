/*
 * Drives a character's AI loop. A coroutine asks the attached DecisionBehaviours, sorted by
 * ascending order, for an Action and runs that action's Perform coroutine to completion. It then
 * idles for preThinkTime, or one frame, before asking again. The decision that produced the action
 * is kept as currentDecision, and Init and DeInit are called on decisions and actions as they
 * start and end. Disabling the component tears down the current action and decision and stops all
 * coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AutomaticBehaviour : MonoBehaviour
{
    private enum Mode { Idling, Thinking, Performing }
    private Mode mode = Mode.Thinking;
    private CharacterMovement2 movement;
    private DecisionBehaviour[] decisions;
    private DecisionBehaviour currentDecision;
    private Action currentAction;
    public float preThinkTime = 0f;

    private void Awake()
    {
        movement = GetComponent<CharacterMovement2>();
        if (movement == null) Debug.LogError("No movement attached to object!");
        decisions = GetComponents<DecisionBehaviour>();
        // Sorting by order gives lower values priority in MakeDecision.
        Array.Sort(decisions, (a, b) => a.order.CompareTo(b.order));
    }

    private void OnEnable()
    {
        mode = Mode.Thinking;
        movement.OnStop += OnStopListener;
        StartCoroutine(StartToThink());
    }

    IEnumerator StartToThink()
    {
        yield return null;
        StartCoroutine(Think());
    }

    private void OnDisable()
    {
        movement.OnStop -= OnStopListener;
        movement.Stop();

        if (currentAction != null)
        {
            currentAction.DeInit();
            currentAction = null;
        }

        if (currentDecision != null)
        {
            currentDecision.DeInit();
            currentDecision = null;
        }
        StopAllCoroutines();
        mode = Mode.Idling;
    }

    private void OnStopListener()
    {
        mode = Mode.Idling;
    }

    private IEnumerator Think()
    {
        while (true)
        {
            if (mode == Mode.Idling)
            {
                if (preThinkTime > 0f) yield return new WaitForSeconds(preThinkTime);
                else yield return null;
                mode = Mode.Thinking;
            }

            // if idle, do thing
            if (mode == Mode.Thinking)
            {
                // this performs auto-DeInit of previous decision
                DecisionBehaviour decision;
                Action action;
                // When no decision yields an action, the current one is released, so the next pass
                // starts again from the lowest order and can reach higher-order decisions.
                if (!MakeDecision(out decision, out action))
                {
                    if (currentDecision != null)
                    {
                        currentDecision.DeInit();
                        currentDecision = null;
                    }
                    mode = Mode.Idling;
                    continue;
                }

                // auto-DeInit performed
                if (decision != currentDecision)
                {
                    if (currentDecision != null)
                     currentDecision.DeInit();
                    currentDecision = decision;
                    currentDecision.Init();
                }

                currentAction = action;
                action.Init();
                yield return StartCoroutine(action.Perform());
                action.DeInit();
                currentAction = null;
                mode = Mode.Idling;
            }
        }
    }

    private bool MakeDecision(out DecisionBehaviour decision, out Action action)
    {
        decision = null;
        action = null;
        for (int k = 0; k < decisions.Count(); k++)
        {
            var candidate = decisions[k];
            if (currentDecision != null)
            {
                // Only decisions whose order does not exceed the current one are asked. Example:
                // with orders 0, 1 and 2 and current 1, decisions 0 and 1 are asked. If both
                // return null, this returns false, Think clears the current decision, and the next
                // pass can reach 2.
                if (candidate.order > currentDecision.order) return false;
            }


            action = candidate.PerformAction();
            if (action != null)
            {
                decision = candidate;
                // actor is set here, before Think calls action.Init; actions such as TriggerAction
                // read it in Init.
                action.actor = gameObject;
                return true;
            }
        }
        return false;
    }
}
