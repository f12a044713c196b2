/*
 * A unit of AI work is a Perform coroutine; actor, duration and thinkTime are set before it runs,
 * and Init/DeInit are optional hooks.
 */
using System.Collections;
using UnityEngine;

public interface IAction
{
    IEnumerator Perform();
}

public abstract class Action : IAction
{
    GameObject _actor;
    public GameObject actor
    {
        get { return _actor; }
        set { _actor = value; }
    }

    public float duration;
    public float thinkTime;

    public abstract IEnumerator Perform();

    public virtual void Init()
    {
    }

    public virtual void DeInit()
    {
    }
}
