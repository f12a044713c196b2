/*
 * Lets an item unlock a door. Awake subscribes to the InteractiveObject's use-with event, and
 * OnDestroy unsubscribes. The listener unlocks the door found on the target and reports true only
 * when it does so.
 */
using UnityEngine;

public class KeyBehaviour : MonoBehaviour {
    private InteractiveObject obj;

    public string keyCode = "key";

    #region Unity Callbacks

    void Awake() {
        obj = GetComponent<InteractiveObject>();
        if(obj == null) {
            Debug.LogError("No InteractiveObject attached to object!");
        }

        if(obj != null) {
            obj.OnUseWith += OnUseWithListener;
        }
    }

    void OnDestroy() {
        if(obj != null) {
            obj.OnUseWith -= OnUseWithListener;
        }
    }

    #endregion

    private bool OnUseWithListener(InteractiveObject obj, GameObject user, Target target) {
        InteractiveObject targetObj = target.asInteractiveObj();
        if(targetObj == null) return false;
        DoorBehaviour door = targetObj.GetComponent<DoorBehaviour>();
        // Returns false, leaving the use unhandled, when the target has no DoorBehaviour, the door
        // is inactive in the hierarchy, or it is already unlocked.
        if(door == null || !door.gameObject.activeInHierarchy || !door.Locked) return false;        
        door.Unlock(targetObj.Owner);
        return true;
    }
}
