/*
 * Locker that opens after a short delay once its obstacle reports it is no longer blocked. Opening
 * hides the trap and tail models, spawns an optional effect, and creates one gem at the tail's
 * position. It then removes itself from the world. The open flag is what CreateMemento records as
 * deleted.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DataStore;
using DataStore2;
using UnityEngine;

public class TailLockerBehaviour : MonoBehaviour, Originator<ITrapData>
{
	#region Behaviours

	private void Awake()
	{
		obj = GetComponent<InteractiveObject>();
		if (obj == null)
		{
			Debug.LogError("No interactive object found!");
		}

        obstacle = GetComponent<ObstacleBehaviour>();
        if (obstacle == null)
        {
            Debug.LogError("No obstaclebehaviour found!");
        }
	}

    private void OnEnable()
    {
        obstacle.ObstacleBlockedEvent += ObstacleEventListener;
    }

    private void OnDisable()
    {
        obstacle.ObstacleBlockedEvent -= ObstacleEventListener;
    }

    #endregion

    #region Private

    private void ObstacleEventListener(bool blocked)
    {
        // The _opening check stops a second coroutine from starting during the 0.2 second wait,
        // and open stops any further ones after the locker has opened.
        if (blocked || open || _opening)
        {
            return;
        }

        StartCoroutine(OpenLocker());
    }

    private IEnumerator OpenLocker()
	{
        _opening = true;

        yield return new WaitForSeconds(0.2f);
        open = true;

	    trapGameObject.SetActive(false);
	    tailGameObject.SetActive(false);

        if (openingEffectPrefab != null)
	    {
            Instantiate(openingEffectPrefab, transform.position, transform.rotation);
	    }

		List<GameObject> gems;
		Dungeon.active.CreateGems(1, out gems);
		GameObject gem = gems.FirstOrDefault();
		if (gem == null)
		{
			Debug.LogError("No gem found!");
		}
		// The gem takes the tail's position and rotation; the tail object is inactive by now, but
		// its transform still holds both.
		gem.transform.position = tailGameObject.transform.position;
		gem.transform.rotation = tailGameObject.transform.rotation;

		var gemObj = gem.GetComponent<InteractiveObject>();
        if (gemObj != null)
		{
			gemObj.AddToWorld(gem.transform.position, true);
		}

	    obj.RemoveFromWorld();

        _opening = false;
	}

	#endregion

	#region Fields

	public GameObject openingEffectPrefab;
	public GameObject trapGameObject;
	public GameObject tailGameObject;
    
	private InteractiveObject obj;
    private ObstacleBehaviour obstacle;
	
	private bool open;
    private bool _opening;

	#endregion

	#region Memento

	void Originator<ITrapData>.SetMemento(Memento<ITrapData> memento)
	{
	}

	void Originator<ITrapData>.CreateMemento(Memento<ITrapData> memento)
	{
		var memData = memento.GetState();
		memData.deleted = open;
		// Position is written only while the locker is closed; an opened one is saved just as
		// deleted.
		if (!memData.deleted)
		{
			memData.x = obj.Owner.Col;
			memData.y = obj.Owner.Row;
		}
	}

	#endregion

}
