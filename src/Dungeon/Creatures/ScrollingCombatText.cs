/*
 * Spawns floating combat text labels through a single static instance. The static Show overloads
 * turn an optional int or string into a message and pass it, with the serialized offset, to that
 * instance. The message type selects one serialized label prefab. That prefab is instantiated at
 * the world position, using the main camera rotation captured at Start, and the message is
 * formatted into the label's existing text.
 */
using System;
using UnityEngine;

using Math = System.Math;

public class ScrollingCombatText : MonoBehaviour
{
	[SerializeField]
	private Vector3 offset = new Vector3(0, 0, -5f);

	#region LabelPrefabs
	[Serializable]
	class Labels
	{
		public GameObject damage;
		public GameObject critical;
		public GameObject damageTaken;
		public GameObject heal;
		public GameObject manaUse;
		public GameObject manaReplenish;
		public GameObject xp;
		public GameObject gold;
        public GameObject strength;
        public GameObject power;
        public GameObject health;
        public GameObject blocked;
        public GameObject miss;
        public GameObject message;
        public GameObject criticalHit;
        public GameObject heroTail;
    }

	[SerializeField]
	Labels labels;
	#endregion

	private static ScrollingCombatText instance;
	private Quaternion rotation;
	private GameObject prevInfo;

	public static void Show(Vector3 position, CombatMessageType type)
	{
		Show(position, type, string.Empty);
	}

	public static void Show(Vector3 position, CombatMessageType type, int value)
	{
		// The D format writes the plain integer with no group separators, for example 1500 becomes
		// "1500".
		Show(position, type, string.Format("{0:D}", value));
	}

	public static void Show(Vector3 position, CombatMessageType type, string value)
	{
		// Requires a live instance: Awake sets it and OnDestroy clears it.
		instance.ShowInternal(position, instance.offset, type, value);
	}

	private void Awake()
	{
		// A second instance logs an error but still replaces the first as the target of every Show
		// call.
		if (instance != null)
			Debug.LogError("More than one scrolling combat text instance!");
		instance = this;
	}

	private void Start()
	{
		rotation = Camera.main.transform.rotation;
	}

	private void OnDestroy()
	{
		instance = null;
	}

	private void ShowInternal(Vector3 position, Vector3 offset, CombatMessageType type,
		string message)
	{
		// Create own label prefab and instantiate that
		GameObject prefab = GetLabelPrefab(type);
		if (!prefab)
			return;

		// The offset is rotated by the camera rotation and added to the prefab's own position. A
		// prefab at (0,1,0) with the default offset (0,0,-5) therefore lands one unit up and five
		// units back toward the camera from the given position.
		offset = prefab.transform.position + rotation*offset;
		GameObject label = Instantiate(prefab, position+offset, rotation);
		if (!string.IsNullOrEmpty(message))
		{
			var textMesh = label.GetComponent<TMPro.TextMeshPro>();
			// The prefab's text acts as a format template, and its {0} placeholder receives the
			// message. An empty message leaves the prefab text unchanged.
			textMesh.text = string.Format(textMesh.text, message);
		}

	}

	private GameObject GetLabelPrefab(CombatMessageType type)
	{
		switch (type)
		{
		case CombatMessageType.Damage:
			return labels.damage;
		case CombatMessageType.Critical:
			return labels.critical;
		case CombatMessageType.DamageTaken:
			return labels.damageTaken;
		case CombatMessageType.Heal:
			return labels.heal;
		case CombatMessageType.ManaUse:
			return labels.manaUse;
		case CombatMessageType.ManaReplenish:
			return labels.manaReplenish;
		case CombatMessageType.Xp:
			return labels.xp;
		case CombatMessageType.Gold:
			return labels.gold;
        case CombatMessageType.Strength:
            return labels.strength;
        case CombatMessageType.Power:
            return labels.power;
        case CombatMessageType.Health:
            return labels.health;
        case CombatMessageType.Blocked:
            return labels.blocked;
        case CombatMessageType.Miss:
            return labels.miss;
        case CombatMessageType.Message:
            return labels.message;
        case CombatMessageType.CriticalHit:
            return labels.criticalHit;
        case CombatMessageType.HeroTail:
            return labels.heroTail;
        }
		// Reached only for types with no case above. A case whose prefab is unassigned returns
		// null without logging, and ShowInternal then skips it.
		Debug.LogError("No label prefab for type: "+type);
		return null;
	}

}
