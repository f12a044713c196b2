using System;
using UnityEngine;

/// <summary>
/// A struct that represents damage dealt to character.
/// </summary>
public struct Damage
{
    /// <summary>
    /// Damage state allows to avoid subsequent multiplications
    /// </summary>
    [Flags]
    private enum State
    {
        None = 0,
        Critical = 1,
        Resisted = 1 << 1,
        Blocked = 1 << 2,
        Missed = 1 << 3
    }

    /// <summary>
    /// Total amount of damage calculated.
    /// </summary>
    public int Total => Mathf.RoundToInt(amount);
        
    /// <summary>
    /// The type of damage.
    /// </summary>
    public DamageType Type => type;

    /// <summary>
    /// Is the damage critical?
    /// </summary>
    public bool IsCritical => (state & State.Critical) == State.Critical;
        
    /// <summary>
    /// Is the damage resisted?
    /// </summary>
    public bool IsResisted => (state & State.Resisted) == State.Resisted;
        
    /// <summary>
    /// Is the damage blocked?
    /// </summary>
    public bool IsBlocked => (state & State.Blocked) == State.Blocked;
        
    /// <summary>
    /// Is the damage missed?
    /// </summary>
    public bool IsMissed => (state & State.Missed) == State.Missed;
        
    private float amount;
    private DamageType type;
    private State state;

    /// <summary>
    /// Initializes a new instance of the <see cref="Damage"/> struct.
    /// </summary>
    public Damage(float damage, DamageType type)
    {
        state = State.None;
        amount = damage;
        this.type = type;
    }

    /// <summary>
    /// Multiplies raw damage amount by given factor.
    /// </summary>
    public void MultiplyDamage(float factor)
    {
        amount *= factor;
    }

    /// <summary>
    /// Multiplies raw damage amount by given factor, only if damage is of given type.
    /// </summary>
    public void MultiplyDamage(float factor, DamageType type)
    {
        if (this.type == type)
        {
            amount *= factor;
        }
    }
        
    /// <summary>
    /// Reduces raw damage amount by given value.
    /// </summary>
    public void ReduceDamage(float reduction)
    {
        amount -= reduction;
    }

    /// <summary>
    /// Reduces raw damage amount by given value, only if damage is of given type.
    /// </summary>
    public void ReduceDamage(float reduction, DamageType type)
    {
        if (this.type == type)
        {
            amount -= reduction;
        }
    }

    /// <summary>
    /// Changes damage type.
    /// </summary>
    public void ChangeType(DamageType type)
    {
        this.type = type;
    }

    /// <summary>
    /// Makes damage critical.
    /// </summary>
    public void MakeCritical()
    {
        if (!IsCritical)
        {
            state |= State.Critical;
            MultiplyDamage(2);
        }
    }

    /// <summary>
    /// Makes damage resisted.
    /// </summary>
    public void MakeResisted()
    {
        if (!IsResisted)
        {
            state |= State.Resisted;
        }
    }
        
    /// <summary>
    /// Makes damage missed.
    /// </summary>
    public void MakeMissed()
    {
        if (!IsMissed)
        {
            state |= State.Missed;
            MultiplyDamage(0);
        }
    }
        
    /// <summary>
    /// Makes damage blocked.
    /// </summary>
    public void MakeBlocked()
    {
        if (!IsBlocked)
        {
            state |= State.Blocked;
        }
    }
        
    /// <summary>
    /// Normalizes damage (rounding to zero if less than 1)
    /// </summary>
    public void Normalize()
    {
        if (amount < 1)
        {
            amount = 0;
        }
    }

    public override string ToString()
    {
        return $"Damage: {Total} ({type})";
    }
}
