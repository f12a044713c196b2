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
        InteractiveObject obj2 = target.asInteractiveObj();
        if(obj2 == null) return false;
        DoorBehaviour door = obj2.GetComponent<DoorBehaviour>();
        if(door == null || !door.gameObject.activeInHierarchy || !door.Locked) return false;        
        door.Unlock(obj2.Owner);
        return true;
    }
}
