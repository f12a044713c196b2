/*
 * Drives a camp trophy that the player uses first to reclaim an enemy type and later to collect
 * gold once that enemy's reward count reaches its limit. SetTrophyTarget is called right after
 * instantiation, before Start, so Start already knows the name and reclaim state. Start uses them
 * to either hide the renderers behind an unrevealed marker or show a reward marker. OnUseListener
 * is subscribed only while enabled and performs the reclaim, the payout or a progress popup.
 * Limits and counts live in DungeonState.ddata.resources.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DataStore;
using DataStore2;
using DarkTonic.MasterAudio;

public class TrophyBehaviour : MonoBehaviour
{
    InteractiveObject obj;
    /// <summary>
    /// This field hides the inherited Object.name and holds the enemy key, not the GameObject's
    /// name.
    /// </summary>
    string name;
    bool reclaimed;
    GameObject noticeGo;
    public GameObject unrevealedPrefab;
    public GameObject rewardPrefab;
    public GameObject puffPrefab;

	void Awake ()
    {
        obj = GetComponent<InteractiveObject>();
        if (obj == null)
        {
            Debug.LogError("No interactive object attached!");
        }
	}

    void Start()
    {
        obj.AddToWorld(transform.position, true);

        if (!reclaimed)
        {
            // An unreclaimed trophy stays invisible until it is used.
            foreach (var r in GetComponentsInChildren<Renderer>())
            {
                r.enabled = false;
            }
            if (unrevealedPrefab != null)
            {
                noticeGo = Instantiate(unrevealedPrefab, transform.position, Quaternion.identity);
            }
        }
        else
        {
            var resources = DungeonState.ddata.resources;
            var limit = resources.getEnemyRewardLimit(name);
            var count = resources.getEnemyRewardCount(name);
            // A reward marker is shown when the count has already reached the limit.
            if (count >= limit)
            {
                // Show reward notice
                if (rewardPrefab != null)
                {
                    noticeGo = Instantiate(rewardPrefab, transform.position, Quaternion.identity);
                }
            }
        }
    }

    void OnEnable()
    {
        if (obj != null)
        {
            obj.OnUse += OnUseListener;
        }
    }

    void OnDisable()
    {
        if (obj != null)
        {
            obj.OnUse -= OnUseListener;
        }
    }

    public void SetTrophyTarget(string name)
    {
        this.name = name;
        var resources = DungeonState.ddata.resources;
        reclaimed = resources.isEnemyReclaimed(name);
    }

    /// <summary>
    /// Blocks further use while a popup coroutine is pending.
    /// </summary>
    bool _open = false;
    bool OnUseListener(InteractiveObject iobj, GameObject user)
    {
        if (name == null)
        {
            Debug.LogError("No enemy target given to trophy");
            return false;
        }

        if (_open)
        {
            return false;
        }

        var resources = DungeonState.ddata.resources;
        if (!reclaimed)
        {
            // The first use reclaims the enemy, sets the reward limit to 5, resets the count,
            // reveals the model and drops one gem.
            reclaimed = true;
            resources.reclaimEnemy(name);
            resources.setEnemyRewardLimit(name, 5);
            resources.resetRewardCount(name);
            if (noticeGo != null)
            {
                Destroy(noticeGo);
            }
            foreach (var r in GetComponentsInChildren<Renderer>())
            {
                r.enabled = true;
            }

            // Create gem
            List<GameObject> gems;
            // The created gems come back through the out list, and each one is moved to the trophy
            // and thrown to the ground.
            Dungeon.active.CreateGems(1, out gems);
            foreach (var go in gems)
            {
                go.transform.position = transform.position;
                var obj = go.GetComponent<InteractiveObject>();
                Dungeon.active.ThrowToGround(obj);
            }

            // Create powerup effect
            MasterAudio.PlaySound3DAtVector3(AudioParameters.PowerUp, transform.position);
            Instantiate(puffPrefab, transform.position, Quaternion.identity);
            return true;
        }

        // Below the limit, the popup shows how many remain. For example, limit 5 and count 3 give
        // 2.
        var limit = resources.getEnemyRewardLimit(name);
        var count = resources.getEnemyRewardCount(name);
        if (count >= limit)
        {
            if (noticeGo != null)
            {
                Destroy(noticeGo);
            }

            // Create gold
            List<GameObject> gold = null;
            // The gold is created with limit * 2 as its argument, so a limit of 5 gives 10.
            Dungeon.active.CreateGold(limit * 2, out gold);
            foreach (var go in gold)
            {
                go.transform.position = transform.position;
                var obj = go.GetComponent<InteractiveObject>();
                Dungeon.active.ThrowToGround(obj);
            }
            // Set next limit + reset counter
            limit += 5;
            // Each payout raises the limit by 5 (5, 10, 15, and so on), and the count starts over.
            resources.setEnemyRewardLimit(name, limit);
            resources.resetRewardCount(name);
            MasterAudio.PlaySound3DAtVector3(AudioParameters.PowerUp, transform.position);
            Instantiate(puffPrefab, transform.position, Quaternion.identity);
        }
        else
        {
            // Show some knowledge
            StartCoroutine(RevealPopup(0, limit - count));
        }
        // Both reclaim and non-reclaim uses report true. False is returned only when no name is
        // set or a popup is pending.
        return true;
    }

    IEnumerator RevealPopup(float delay, int countToNextReward)
    {
        _open = true;
        yield return new WaitForSeconds(delay);
        UIManager.Show(WindowType.PopupMonster, null, null, (Vector2)Interaction.Instance.Position, name, countToNextReward);
        // The flag is cleared right after Show, so it only blocks uses during the delay.
        _open = false;
    }
}
