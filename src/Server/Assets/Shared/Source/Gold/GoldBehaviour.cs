/*
 * A pickup that, when its InteractiveObject is used, credits its value as gold or gems to the
 * active dungeon's inventory. It then shows scrolling text, plays an optional effect and a sound,
 * zeroes its value, and removes and hides itself. Value and type are saved and restored through
 * memento state.
 */
using UnityEngine;

/// <summary>
/// Represents gold or other pickups in the game world
/// </summary>
[RequireComponent(typeof(InteractiveObject))]
public class GoldBehaviour : MonoBehaviour, DataStore.Originator<DataStore2.IGoldData>, IIndicatorOffset
{
	private InteractiveObject obj;

	[SerializeField]
	private GoldType _type;
	public GoldType type
	{
		get { return _type; }
		private set { _type = value; }
	}

	public int value
	{
		get;
		set;
	}

    public GameObject pickupEffectPrefab;
    public Transform pickupEffectTransform;

	/// <summary>
	/// Awake runs before OnEnable, so obj is set before OnEnable subscribes to its OnUse event.
	/// </summary>
	void Awake()
	{
		obj = GetComponent<InteractiveObject>();
		if (obj == null)
		{
			Debug.LogError("The object must have an InteractiveObject script attached!");
		}	
	}

	public void SetMemento(DataStore.Memento<DataStore2.IGoldData> memento)
	{
		DataStore2.IGoldData data = memento.GetState();
		value = data.value;
		type = data.type;
	}

	public void CreateMemento(DataStore.Memento<DataStore2.IGoldData> memento)
	{
		DataStore2.IGoldData data = memento.GetState();
		data.value = value;
		data.type = type;
		// A zero value is saved as deleted, and pickup zeroes the value, so a collected pickup is
		// recorded as deleted.
		data.deleted = (value == 0);
		// The grid position is written only while the object is in the world; otherwise the state
		// keeps whatever x and y it already held.
		if (obj.InWorld)
		{
			data.x = obj.Owner.Col;
			data.y = obj.Owner.Row;
		}          
		memento.SetState(data);  
	}
	
	void OnEnable()
	{
		obj.OnUse += OnPickupListener;
	}
	
	void OnDisable()
	{
		obj.OnUse -= OnPickupListener;
	}
	
	/// <summary>
	/// Returns false with nothing changed when there is no inventory. A type other than Gold or
	/// Gems awards nothing but is still removed.
	/// </summary>
	private bool OnPickupListener(InteractiveObject obj, GameObject user)
	{
		DungeonInventory inventory = Dungeon.active.GetComponent<DungeonInventory>();
		if (inventory == null)
		{
			Debug.LogWarning("Can not pickup gold because could not find inventory");
			return false;
		}
		if (type == GoldType.Gold)
		{
			inventory.AddGold(obj, value);
			ScrollingCombatText.Show(this.transform.position, CombatMessageType.Gold, value);
		}
		else if (type == GoldType.Gems)
		{
			inventory.AddGems(obj, value);
			ScrollingCombatText.Show(this.transform.position, CombatMessageType.HeroTail, value);
		}

        if (pickupEffectPrefab)
        {
            var rot = Quaternion.identity;

            if (pickupEffectTransform != null)
            {
                rot = pickupEffectTransform.rotation;
            }

            GameObject.Instantiate(pickupEffectPrefab, transform.position, rot);
        }

		DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3(AudioParameters.AddGold, transform.position);

		// Zeroing the value before removal makes a later CreateMemento flag this pickup as
		// deleted.
		value = 0;
		obj.RemoveFromWorld();
		this.gameObject.SetActive(false);
		return true;
	}

	public bool OverrideCOG()
	{
		return true;
	}
	
	public Vector3 GetScale()
	{
		// Smaller than the average gold pickup because a bag is pretty big
		return new Vector3(0.8f, 0.8f, 0.8f);
	}
	
	public float GetHeightOffset()
	{
		return 0f;
	}
}
