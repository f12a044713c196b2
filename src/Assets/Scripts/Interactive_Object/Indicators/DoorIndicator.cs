using System.Collections;
using UnityEngine;

public class DoorIndicator : MonoBehaviour
{
    InteractiveIndicator indicator;
    InteractiveObject objA;
    InteractiveObject objB;
    DoorBehaviour door;

    [SerializeField]
    GameObject arrow;

    float checkInterval = 0.5f;

    public void HideArrow()
    {
        arrow.SetActive(false);
    }

    void Awake()
    {
        indicator = GetComponent<InteractiveIndicator>();

        if (indicator == null)
        {
            Debug.LogError("No InteractiveIndicator found!");
        }

        arrow.SetActive(false);
    }

    void Start()
    {
        objA = indicator.Target.GetComponent<InteractiveObject>();
        door = objA.GetComponent<DoorBehaviour>();
        Cell cell = Room.TryGetNeighborDoor(objA.Owner);
        objB = cell.gameObject.GetComponent<InteractiveObject>();

        if (objA != null && objB != null)
        {
            Vector3 dir = (objB.transform.position - objA.transform.position).normalized;
            indicator.offset = 0.5f * dir;
            arrow.transform.position -= 0.5f * dir;
            arrow.transform.rotation = Quaternion.LookRotation(dir) * Quaternion.Euler(Vector3.up * 90);

            bool visibility = objA != null && objA.Owner.room.explored &&
              (objB != null && !objB.Owner.room.explored);
            arrow.SetActive(objA.gameObject.activeInHierarchy == true ? false : visibility);
        }
    }

    void OnEnable()
    {
        indicator.OnUse += OnUseListener;
        indicator.OnVisibilityChanged += OnVisibilityChangedListener;
        StartCoroutine(IndicatorCheck(checkInterval));
    }

    void OnDisable()
    {
        indicator.OnUse -= OnUseListener;
        indicator.OnVisibilityChanged -= OnVisibilityChangedListener;
    }

    IEnumerator IndicatorCheck(float interval)
    {
        yield return new WaitForSeconds(interval);

        while (true)
        {
            if (arrow != null && !arrow.activeInHierarchy)
            {
                bool visibility = objA != null && objA.Owner.room.explored &&
                  (objB != null && !objB.Owner.room.explored);

                if (objA != null && objB != null &&
                    objA.Owner.room.visibility == Room.Visibility.Hidden &&
                    objB.Owner.room.visibility == Room.Visibility.Hidden)
                {
                    if (visibility)
                    {
                        OnVisibilityChangedListener(true);
                    }
                }
            }

            yield return new WaitForSeconds(interval);
        }
    }

    void OnVisibilityChangedListener(bool visible)
    {
        bool visibility = objA != null && objA.Owner.room.explored &&
          (objB != null && !objB.Owner.room.explored);

        arrow.SetActive(visible == false ? false : visibility);

        if (objB != null && !objB.gameObject.activeInHierarchy && !visible)
        {
            InteractiveIndicator ind = Dungeon.active.GetIndicator(objB);
            DoorIndicator doorInd = ind.GetComponent<DoorIndicator>();
            doorInd.HideArrow();
        }
    }

    bool OnUseListener(GameObject user)
    {
        if (door.open)
        {
            return false;
        }
        else
        {
            var chr = user.GetComponent<CharacterBehaviour>();
            return chr.SetTarget(new Target(objA.Owner));
        }
    }
}
