/*
 * Spawns one trophy under this object for each configured enemy name whose recorded count is above
 * zero. It then hands the enemy name to the trophy's TrophyBehaviour, which reads that enemy's
 * reclaim state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DataStore;
using DataStore2;

public class CampTrophies : MonoBehaviour
{
    // Definition of a trophy

    [Serializable]
    public class Trophy
    {
        public string name; // e.g. "goblin"
        public GameObject prefab; // e.g. GoblinTrophy
    }

    public List<Trophy> trophies = new List<Trophy>();

	void Start ()
    {
        var resources = DungeonState.ddata.resources;
        foreach (var t in trophies)
        {
            var count = resources.getEnemyStats(t.name);
            if (count <= 0)
            {
                continue;
            }

            var instance = Instantiate(t.prefab, transform.position, Quaternion.identity);
            instance.transform.parent = transform;
            // The prefab's own world position and rotation are reused as local offsets, so
            // trophies are laid out relative to this object.
            instance.transform.localPosition = t.prefab.transform.position;
            instance.transform.localRotation = t.prefab.transform.rotation;
            var trophy = instance.GetComponent<TrophyBehaviour>();
            if (trophy == null)
            {
                Debug.LogError("No trophybehaviour attached!");
                continue;
            }
            trophy.SetTrophyTarget(t.name);
        }
	}
}
