/*
 * Shows as many swarm members as the character's health allows, spawning a puff at each member
 * whose visibility changes. It recomputes this on start and after every damage or heal event.
 */
using System.Collections.Generic;
using UnityEngine;


public class MosskiltoABehaviour : MonoBehaviour
{
    public List<GameObject> swarm = new List<GameObject>();
    public Vector3 puffOffset;
    public GameObject puffPrefab;
    Character character;

    void Awake()
    {
        character = GetComponent<Character>();
        if (character == null)
        {
            Debug.LogError("No Character component found!");
        }
    }

    void Start()
    {
        UpdateSwarm();
    }

    void OnEnable()
    {
        character.OnCharacterTakeDamage += OnCharacterHealthChangedListener;
        character.OnCharacterHeal += OnCharacterHealthChangedListener;
    }

    void OnDisable()
    {
        character.OnCharacterTakeDamage -= OnCharacterHealthChangedListener;
        character.OnCharacterHeal -= OnCharacterHealthChangedListener;
    }

    void OnCharacterHealthChangedListener(Damage damage)
    {
        UpdateSwarm();
    }

    void UpdateSwarm()
    {
        for (var i = 0; i < swarm.Count; i++)
        {
            var member = swarm[i];
            // Member i stays visible while i / Count is below healthPercent. With four members and
            // healthPercent 0.6, the ratios are 0, 0.25, 0.5 and 0.75, so the first three show.
            var ratio = (float)i / swarm.Count;
            var show = ratio < character.healthPercent;

            if (member.activeInHierarchy != show && puffPrefab != null)
            {
                Instantiate(puffPrefab, member.transform.position + puffOffset, Quaternion.identity);
            }
            
            member.SetActive(show);
        }
    }
}
