/*
 * Base type for thrown objects; Throw does nothing unless a subclass overrides it.
 */
using UnityEngine;

public abstract class Projectile : MonoBehaviour {
    public virtual void Throw() { }
}
