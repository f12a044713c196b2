/*
 * Base for AI decision components: subclasses return the next Action from PerformAction, or null
 * for none.
 */
using ProtoBuf;
using UnityEngine;

[RequireComponent(typeof(AutomaticBehaviour))]
public abstract class DecisionBehaviour : MonoBehaviour
{
    public int order = 1;
    public abstract Action PerformAction();

    public override string ToString()
    {
        return GetType().Name;
    }

    public virtual void Init()
    {
    }
    public virtual void DeInit()
    {
    }
}
