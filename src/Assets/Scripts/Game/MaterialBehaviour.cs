/*
 * Exposes the DamageType set in the inspector as a read-only property.
 */
using UnityEngine;

public class MaterialBehaviour : MonoBehaviour {
    [SerializeField]
    private DamageType damageType;

    public DamageType DamageType {
        get { return damageType; }
    }
}
