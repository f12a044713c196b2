/*
 * Declares an enemy loadout type that adds nothing to its base.
 */
using UnityEngine;
using DataStore2;

public class EnemyLoadout : CharacterLoadout
{
}
