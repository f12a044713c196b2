/*
 * Implements an XP pickup. When its InteractiveObject is used, the value is added to the user's
 * Character, combat text and a sound play, and an optional effect spawns. The object is then
 * removed from the world and deactivated. Value and type are saved and restored through a memento.
 * The indicator gets a fixed scale and height offset.
 */
using UnityEngine;
using System;
using DarkTonic.MasterAudio;
using DataStore;
using DataStore2;
using random = UnityEngine.Random;

[RequireComponent(typeof(InteractiveObject))]
public class XPBehaviour : MonoBehaviour, Originator<IGoldData>, IIndicatorOffset
{
    InteractiveObject obj;
    public GameObject pickupEffectPrefab;
    public Transform pickupEffectTransform;

    /// <summary>
    /// Defaults to Xp; only SetMemento can change it.
    /// </summary>
    GoldType _type = GoldType.Xp;
    public GoldType type { get { return _type; } private set { _type = value; } }

    [HideInInspector]
    public int value { get; set; }

    public void SetMemento(Memento<IGoldData> memento)
    {
        var data = memento.GetState();
        value = data.value;
        type = data.type;
    }

    public void CreateMemento(Memento<IGoldData> memento)
    {
        var data = memento.GetState();
        data.value = value;
        data.type = type;
        // A collected pickup has value 0 and is therefore saved as deleted. The grid position is
        // written only while the object is in the world; otherwise x and y keep whatever the
        // memento already held.
        data.deleted = value == 0;
        if (obj.InWorld)
        {
            data.x = obj.Owner.Col;
            data.y = obj.Owner.Row;
        }
        memento.SetState(data);
    }

    void Awake()
    {
        obj = GetComponent<InteractiveObject>();
        if (obj == null)
        {
            Debug.LogError("The object must have an InteractiveObject script attached!");
        }
    }

    void OnEnable()
    {
        // The listener is attached only while the component is enabled, so deactivating the
        // GameObject after pickup also detaches it.
        obj.OnUse += OnPickupListener;
    }

    void OnDisable()
    {
        obj.OnUse -= OnPickupListener;
    }

    bool OnPickupListener(InteractiveObject obj, GameObject user)
    {
        var character = user.GetComponent<Character>();

        // Add XP to character
        character.AddXP(value);

        // Create combat text
        ScrollingCombatText.Show(transform.position, CombatMessageType.Xp, value);
        MasterAudio.PlaySound3DAtVector3(AudioParameters.XpPickup, transform.position);

        // Create pickup effect
        if (pickupEffectPrefab != null)
        {
            var rotation = Quaternion.identity;
            if (pickupEffectTransform != null)
            {
                rotation = pickupEffectTransform.rotation;
            }
            Instantiate(pickupEffectPrefab, transform.position, rotation);
        }

        // Zeroing the value before removal makes any later memento mark this pickup as deleted.
        value = 0;
        obj.RemoveFromWorld();
        gameObject.SetActive(false);
        return true;
    }

    #region Implementation of IIndicatorOffset
    public bool OverrideCOG()
    {
        return true;
    }

    /// <summary>
    /// A uniform 0.8 scale, together with the zero height offset below, sets the indicator's fixed
    /// look.
    /// </summary>
    public Vector3 GetScale()
    {
        return new Vector3(0.8f, 0.8f, 0.8f);
    }

    public float GetHeightOffset()
    {
        return 0f;
    }
    #endregion
}
