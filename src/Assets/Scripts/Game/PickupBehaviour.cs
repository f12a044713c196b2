/*
 * Makes an item bob above its cell while it is usable and in the world, and moves it toward the
 * inventory when it is used. Pickup first removes the item from the world. If the inventory can't
 * fit the item, it is thrown back to the ground. Otherwise it is added to the inventory and passed
 * to ThrowToConsubar.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

[RequireComponent(typeof(InteractiveObject))]
public class PickupBehaviour : MonoBehaviour {
    private InteractiveObject obj;
    private const float height = 0.3f;
    private const float amplitude = 0.075f;
    private const float speed = 3f;
    /// <summary>
    /// Gives each instance a random phase drawn from PseudoRandom when the field is initialised, so
    /// pickups don't bob in step.
    /// </summary>
    private float timeOffset = PseudoRandom._instance.NextFloat(1.5f);
    private float time = Mathf.PI;

    #region Unity Callbacks

    void Awake () {
        obj = GetComponent<InteractiveObject>();
        if(obj == null) {
            Debug.LogError("The object must have an InteractiveObject script attached!");
        }
	}

	void OnEnable () {
        obj.OnUse += Pickup;
	}

    void OnDisable () {
        obj.OnUse -= Pickup;
    }

    void Update () {
        if(obj.usable && obj.InWorld) {
            Vector3 position = transform.localPosition;
            // Height oscillates around 0.3, so y ranges from 0.225 to 0.375.
            position.y = height + amplitude * Mathf.Sin(time + timeOffset);
		    transform.localPosition = position;
            time += Time.deltaTime * speed;
        }
        else if(time > Mathf.PI) {
            time = Mathf.PI;
        }
    }
    #endregion

    private bool Pickup(InteractiveObject obj, GameObject user) {
        if(Dungeon.active == null) {
            Debug.LogError("Could not pick up item because there is no active dungeon.");
            return false;
        }

        obj.RemoveFromWorld();

        // Removal from the world happens before this check, so a full inventory still returns true
        // after the item is dropped back on the ground.
        if(!Dungeon.active.Inventory.CanFit(obj)) {
            MasterAudio.PlaySound3DAtVector3(AudioParameters.SwooshHi, transform.position);
            Dungeon.active.ThrowToGround(obj, transform.position);
            return true;
        }

        if(Dungeon.active.Inventory.AddToInventory(obj)) {
            MasterAudio.PlaySound3DAtVector3(AudioParameters.PickUpItem, transform.position);
            Dungeon.active.ThrowToConsubar(obj);
            return true;
        }

        return true;
    }
}
