/*
 * Sets up a shopkeeper character: it gets a speed bonus and has its usable behaviour turned off.
 * It is parented under the active dungeon and registered as an interactive while enabled.
 */
using System;

using UnityEngine;

public class ShopKeeperBehaviour : UsableObject
{
    private Character character;
    public GameObject puffEffectPrefab;
    public Vector3 puffEffectOffset = Vector3.zero;
    
    public int speed = 100;

    private void Awake()
    {
        character = GetComponent<Character> ();
        if (character == null)
        {
            Debug.LogError("No character script!");
        }

        // Adds speed to the Speed attribute as an effect on the Character found above, so
        // character must exist at this point.
        AttributeModifier attribmod = new AttributeModifier();
        attribmod.type = Attributes.Type.Speed;
        attribmod.value = speed;

        Effect effect = new Effect();
        effect.Add(attribmod);
        character.AddEffect(effect);

        SetUsableType(ConsumableType.None); //disables usable behaviour
    }

    private void Start()
    {
        // This object is instanciate before dungeon is loaded... stupid
        transform.parent = Dungeon.active.transform;
    }

    private void OnEnable()
    {
        // Added before being marked active; OnDisable undoes the two steps in reverse order.
        Dungeon.active.AddInteractive(this);
        Dungeon.active.SetInteractiveActive(this, true);
    }
    private void OnDisable()
    {
        Dungeon.active.SetInteractiveActive(this, false);
        Dungeon.active.RemoveInteractive(this);
    }
}
