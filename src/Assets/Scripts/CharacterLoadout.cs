/*
 * Keeps track of the gear worn in each equipment slot of a character and applies that gear's
 * stats, effects, skills and visible meshes. Awake builds one slot for each recognized bone found
 * anywhere in the hierarchy. It then creates hidden default items from the serialized prefabs, and
 * Start equips them into slots that are still empty. Equip and the private Unequip overload are
 * the core pair: each reverses what the other does, and unequipping through the public overloads
 * puts the slot's default back. Incoming damage wears down non-default armor or helmet durability,
 * and events report equips, unequips and durability loss.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DataStore2;
using System.Linq;
using I2.Loc;
using DarkTonic.MasterAudio;

public class CharacterLoadout : MonoBehaviour {
    public delegate void OnLoadoutEvent(EquipBehaviour equipment);

    /// <summary>
    /// One per recognized bone. It holds the bone transform, the item currently worn, the mesh
    /// spawned for it, an optional default item to fall back to, and the elemental effect spawned
    /// under that mesh.
    /// </summary>
    private class EquipmentSlot {
        public EquipmentType type;
        public Transform parent;
        public EquipBehaviour equipment;
        public GameObject mesh;
        public EquipBehaviour defaultEquip;
        public GameObject effect;
    }
    
    /// <summary>
    /// A lookup row for GetEffectPrefab, which needs both the equipment type and the damage type to
    /// match. If several rows match, only the first one in the list is used.
    /// </summary>
    [Serializable]
    public class EquipmentEffect {
        public EquipmentType equipmentType;
        public DamageType elemetalType;
        public GameObject prefab;
    }

    /// <summary>
    /// Maps exact bone names to slot types. An equipment type with no bone in the hierarchy gets no
    /// slot, and Equip then returns null for it. If two bones share a name, the one visited last in
    /// the depth-first walk replaces the earlier slot.
    /// </summary>
    private static Dictionary<string, EquipmentType> transformNames = new Dictionary<string, EquipmentType>() {
        { "helmet_jnt", EquipmentType.Helmet },
        { "weapon_B_jnt", EquipmentType.Weapon},
        { "weapon_F_jnt", EquipmentType.Shield},
        { "backpack_jnt", EquipmentType.Backpack },
        { "armor_jnt", EquipmentType.Armor },
        { "hips_jnt", EquipmentType.Ring },
    };

    private Character character;
    private CombatBehaviour combat;
    /// <summary>
    /// Filled only during Awake, and never added to or removed from afterwards.
    /// </summary>
    private Dictionary<EquipmentType, EquipmentSlot> slots = new Dictionary<EquipmentType, EquipmentSlot>();

    public event OnLoadoutEvent OnEquip;
    public event OnLoadoutEvent OnUnequip;
    public event Action<EquipBehaviour, int> OnLoseDurability;

    [SerializeField] private GameObject defaultWeapon;
    [SerializeField] private GameObject defaultHelmet;
    [SerializeField] private GameObject defaultBackpack;

    public GameObject armorEquipEffectPrefab;
    public GameObject helmetEquipEffectPrefab;
    public GameObject weaponEquipEffectPrefab;

    public List<EquipmentEffect> equipmentEffects = new List<EquipmentEffect>();

    /// <summary>
    /// Slots must be built before the defaults are initialized, because InitializeDefaultEquipment
    /// indexes slots by type and throws KeyNotFoundException when the matching bone is absent.
    /// </summary>
    void Awake() {
        character = GetComponent<Character>();
        if (character == null) {
            Debug.LogError("Character is null!");
        }
        combat = GetComponent<CombatBehaviour>();
        if (combat == null) {
            Debug.LogWarning("No combat behaviour!");
        }
        AssignTransformsRecursive(transform);

        if (defaultWeapon != null) {
            InitializeDefaultEquipment(defaultWeapon);
        }
        if (defaultHelmet != null) {
            InitializeDefaultEquipment(defaultHelmet);
        }
        if (defaultBackpack) {
            InitializeDefaultEquipment(defaultBackpack);
        }
    }

    /// <summary>
    /// Creates item data for the prefab, instantiates a copy, attaches the data through Caretaker
    /// and records the copy as the slot's default. The copy stays inactive and is only referenced
    /// until Start or Unequip equips it.
    /// </summary>
    void InitializeDefaultEquipment(GameObject equipmentPrefab) {
        IItemData itemData = DataStore.Factory.CreateItem(equipmentPrefab);
        GameObject equipmentObject = Instantiate(equipmentPrefab);
        equipmentObject.name = itemData.name;
        EquipBehaviour equip = equipmentObject.GetComponent<EquipBehaviour>();
        if (equip != null) {
            DataStore.Caretaker<IItemData>.SetState(equip, itemData);
            slots[itemData.equipmentType].defaultEquip = equip;
        }
        equipmentObject.SetActive(false);
    }    

    /// <summary>
    /// Start runs after every Awake, so an item equipped in between is kept. Defaults go only into
    /// empty slots and use effects=false, so no equip effect or sound plays.
    /// </summary>
    void Start() {
        if (defaultWeapon != null && slots[EquipmentType.Weapon].equipment == null) {
            Equip(slots[EquipmentType.Weapon].defaultEquip, false);
        }
        if (defaultHelmet != null && slots[EquipmentType.Helmet].equipment == null) {
            Equip(slots[EquipmentType.Helmet].defaultEquip, false);
        }
        if (defaultBackpack != null && slots[EquipmentType.Backpack].equipment == null) {
            Equip(slots[EquipmentType.Backpack].defaultEquip, false);
        }
    }

    /// <summary>
    /// character is resolved in Awake, which runs before OnEnable, so the subscription sees the
    /// cached reference.
    /// </summary>
    void OnEnable() {
        if (character != null) {
            character.OnCharacterTakeDamage += OnCharacterTakeDamageListener;
        }
    }

    void OnDisable() {
        if (character != null) {
            character.OnCharacterTakeDamage -= OnCharacterTakeDamageListener;
        }
    }

    /// <summary>
    /// Depth-first walk over the whole hierarchy, so bones at any depth are found.
    /// </summary>
    void AssignTransformsRecursive(Transform transform) {
        var type = EquipmentType.Unknown;
        if (transformNames.TryGetValue(transform.name, out type)) {
            var slot = new EquipmentSlot();
            slot.type = type;
            slot.parent = transform;
            slot.equipment = null;
            slot.mesh = null;

            slots[type] = slot;
        }

        for (int i = 0; i < transform.childCount; i++) {
            AssignTransformsRecursive(transform.GetChild(i));
        }
    }

    #region Equip
    public bool IsEquipped(GameObject go) {
        var equipment = go.GetComponent<EquipBehaviour>();
        if (equipment == null) {
            return false;
        }
        return IsEquipped(equipment);
    }

    /// <summary>
    /// Compares by reference with the slot's current item. An item whose type has no slot is never
    /// reported as equipped.
    /// </summary>
    public bool IsEquipped(EquipBehaviour equipment) {
        var slot = GetEquipmentSlot(equipment.equipmentType);
        if (slot == null) {
            return false;
        }
        return slot.equipment == equipment;
    }

    public bool IsDefault(EquipBehaviour equipment) {
        var slot = GetEquipmentSlot(equipment.equipmentType);
        if (slot == null) {
            return false;
        }
        return slot.defaultEquip == equipment;
    }

    public EquipBehaviour Equip(GameObject go) {
        return Equip(go.GetComponent<EquipBehaviour>());
    }

    ///<return>Previously equipped item, if any</return>
    ///<summary>Equip given equipment</summary>
    public EquipBehaviour Equip(EquipBehaviour equipment, bool effects = true) {
        if (equipment == null) {
            Debug.LogError("Trying to equip null object");
            return null;
        }

        // Returns null both when the type has no slot and when nothing was worn before, so callers
        // cannot tell those cases apart.
        var slot = GetEquipmentSlot(equipment.equipmentType);
        if (slot == null) {
            return null;
        }

        //unequip if already equipped
        if (slot.equipment == equipment) {
            // Equipping the item already worn acts as a toggle. It returns the removed item, and
            // the slot's default is equipped in its place with effects. If that item is itself the
            // default, it is removed and then equipped again.
            return Unequip(slot, true);
        }

        EquipBehaviour prevEquipment = null;
        if (slot.equipment != null) {
            // The previous item is removed without equipping the default, so the default is not
            // briefly applied and then replaced.
            prevEquipment = Unequip(slot, false);
        }

        // These weapon-only character values are reset to Pure, None and 1 when the weapon is
        // unequipped.
        if (equipment.equipmentType == EquipmentType.Weapon) {
            character.damageType = equipment.elementalType;
            character.weaponType = equipment.weaponType;
            character.attackDelay = equipment.attackDelay;
        }

        character.AddEffect(equipment.GetEffect());
        foreach (var skill in equipment.GetSkills()) {
            combat.AddSkill(skill);
        }

        slot.equipment = equipment;

        // The visible mesh is a new instance parented to the bone, using the item's own offset,
        // rotation and scale. Items without a mesh still apply their stats and skills, but get no
        // visuals, no sound and no elemental effect.
        if (equipment.mesh != null) {
            var mesh = GameObject.Instantiate(equipment.mesh);
            mesh.transform.parent = slot.parent;
            mesh.transform.localRotation = Quaternion.Euler(equipment.rotation);
            mesh.transform.localPosition = equipment.offset;
            mesh.transform.localScale = equipment.scale;
            slot.mesh = mesh;

            var effectPrefab = GetEffectPrefab(equipment.equipmentType, equipment.elementalType);
            if (effectPrefab != null) {
                // The elemental effect is stored in the slot so that Unequip and RefreshEquipment
                // can destroy it. The equip flash below is not stored and stays parented to the
                // mesh.
                slot.effect = GameObject.Instantiate(effectPrefab, mesh.transform.position, mesh.transform.rotation);
                slot.effect.transform.parent = mesh.transform;
            }

            if (effects) {
                var equipEffectPrefab = GetEquipEffectPrefab(equipment);
                if (equipEffectPrefab != null) {
                    var effect = GameObject.Instantiate(equipEffectPrefab, mesh.transform.position, mesh.transform.rotation);
                    effect.transform.parent = mesh.transform;
                }

                MasterAudio.PlaySound3DAtVector3(AudioParameters.FlapA, transform.position);
            }
        }

        // The item object itself is parked, inactive, under the character. Unequip later moves it
        // under the character's parent.
        equipment.transform.parent = transform;
        equipment.transform.localPosition = Vector3.zero;
        equipment.gameObject.SetActive(false);

        if (OnEquip != null) {
            OnEquip.Invoke(equipment);
        }

        return prevEquipment;
    }

    /// <summary>
    /// Shield and weapon share one prefab. Backpack, ring and any other type get none.
    /// </summary>
    GameObject GetEquipEffectPrefab(EquipBehaviour equipment) {
        if (equipment.equipmentType == EquipmentType.Armor) {
            return armorEquipEffectPrefab;
        } else if (equipment.equipmentType == EquipmentType.Helmet) {
            return helmetEquipEffectPrefab;
        } else if (equipment.equipmentType == EquipmentType.Shield || equipment.equipmentType == EquipmentType.Weapon) {
            return weaponEquipEffectPrefab;
        } else {
            return null;
        }
    }

    /// <summary>
    /// The character effect is removed before ResetBaseStats and added back afterwards, so the
    /// character ends up carrying the effect returned after the reset. The elemental visual is
    /// rebuilt with the elementalType the item has after the reset. Items that are not equipped
    /// only get their stats reset.
    /// </summary>
    public void RefreshEquipment(EquipBehaviour equip) {
        bool equipped = IsEquipped(equip);
        if (equipped) {
            character.RemoveEffect(equip.GetEffect());
        }

        var slot = GetEquipmentSlot(equip.equipmentType);
        if (slot.equipment == equip) {
            Destroy(slot.effect);
            slot.effect = null;
        }

        equip.ResetBaseStats();

        if (equipped) {
            character.AddEffect(equip.GetEffect());
            if (equip.equipmentType == EquipmentType.Weapon) {
                character.damageType = equip.elementalType;
            }
            if (slot.equipment == equip) {
                var effectPrefab = GetEffectPrefab(equip.equipmentType, equip.elementalType);
                if (effectPrefab != null && slot.mesh != null) {
                    var mesh = slot.mesh.transform;
                    slot.effect = GameObject.Instantiate(effectPrefab, mesh.position, mesh.rotation);
                    slot.effect.transform.parent = mesh;
                }
            }
        }
    }

    GameObject GetEffectPrefab(EquipmentType equipmentType, DamageType elementalType) {
        EquipmentEffect effect = null;
        // Both the type and the element must match. When nothing matches, the method returns null.
        effect = equipmentEffects.FirstOrDefault(e => e.equipmentType == equipmentType && e.elemetalType == elementalType);
        if (effect != null) {
            return effect.prefab;
        }
        return null;
    }

    #endregion
    #region Unequip
    /// <summary>
    /// Goes through the private overload with its default argument, so the slot's default item
    /// replaces whatever is removed.
    /// </summary>
    public EquipBehaviour Unequip(EquipmentType type) {
        EquipmentSlot slot = null;
        if (!slots.TryGetValue(type, out slot)) {
            Debug.LogError($"Trying to unequip unknown slot: {type}");
            return null;
        }
        return Unequip(slot);
    }

    public EquipBehaviour Unequip(GameObject go) {
        return Unequip(go.GetComponent<EquipBehaviour>());
    }

    /// <summary>
    /// Refuses any item that is not the one currently in its slot and logs an error, so only the
    /// worn item can be removed this way.
    /// </summary>
    public EquipBehaviour Unequip(EquipBehaviour equipment) {
        if (equipment == null) {
            Debug.LogError("Trying to equip null object");
            return null;
        }

        EquipmentSlot slot = null;
        if (!slots.TryGetValue(equipment.equipmentType, out slot)) {
            Debug.LogError($"Trying to unequip unknown slot: {equipment.equipmentType}");
            return null;
        }

        if (slot.equipment == null || slot.equipment != equipment) {
            Debug.LogError("Trying to unequip item that is not equipped");
            return null;
        }

        return Unequip(slot);
    }

    //Unequips equipement, destroys its mesh and equips default one
    EquipBehaviour Unequip(EquipmentSlot slot, bool equipDefault = true) {
        // Nothing is worn, so nothing is undone and the default is not equipped either.
        var equipment = slot.equipment;
        if (equipment == null) {
            return null;
        }

        character.RemoveEffect(equipment.GetEffect());
        if (equipment.equipmentType == EquipmentType.Weapon) {
            character.damageType = DamageType.Pure;
            character.weaponType = WeaponType.None;
            character.attackDelay = 1;
        }

        foreach (var skill in equipment.GetSkills()) {
            combat.RemoveSkill(skill);
        }

        if (slot.mesh != null) {
            // DestroyImmediate removes the mesh from the bone right away instead of at the end of
            // the frame, before a default's mesh may be added to the same bone below.
            GameObject.DestroyImmediate(slot.mesh);
        }

        if (slot.effect != null) {
            Destroy(slot.effect);
        }

        equipment.transform.parent = transform.parent;

        // Fired before the slot is cleared, so listeners still see the item as equipped.
        if (OnUnequip != null) {
            OnUnequip.Invoke(slot.equipment);
        }

        slot.equipment = null;
        slot.mesh = null;
        slot.effect = null;

        // The default is equipped with effects on, so its flash and sound play.
        if (equipDefault && slot.defaultEquip != null) {
            Equip(slot.defaultEquip, true);
        }

        return equipment;
    }

    /// <summary>
    /// Only slot fields change while iterating, not the dictionary, so the enumeration stays valid.
    /// Slots that have a default end up wearing that default again.
    /// </summary>
    public void UnequipAll() {
        foreach (var slot in slots.Values) {
            if (slot.equipment == null) {
                continue;
            }
            Unequip(slot.equipment);
        }
    }

    #endregion

    /// <summary>
    /// Poison damage never wears gear. Default items are excluded, so only real armor and helmets
    /// lose durability. When both are worn, Random.Range(0, 2) returns 0 or 1 because its integer
    /// maximum is exclusive, which gives each piece an even chance.
    /// </summary>
    void OnCharacterTakeDamageListener(Damage damage) {
        if (damage.Type == DamageType.Poisoned) {
            return;
        }

        var armorSlot = GetEquipmentSlot(EquipmentType.Armor);
        var helmetSlot = GetEquipmentSlot(EquipmentType.Helmet);

        bool hasArmor = armorSlot != null && armorSlot.equipment != null && armorSlot.equipment != armorSlot.defaultEquip;
        bool hasHelmet = helmetSlot != null && helmetSlot.equipment != null && helmetSlot.equipment != helmetSlot.defaultEquip;

        if (hasArmor && hasHelmet == true) {
            int choice = UnityEngine.Random.Range(0, 2);
            if (choice == 0) {
                LoseDurability(EquipmentType.Helmet, 1);
            } else if (choice == 1) {
                LoseDurability(EquipmentType.Armor, 1);
            }
        } else if (!hasArmor && hasHelmet == true) {
            LoseDurability(EquipmentType.Helmet, 1);
        } else if (hasArmor && !hasHelmet) {
            LoseDurability(EquipmentType.Armor, 1);
        }
    }

    /// <summary>
    /// Durability is clamped at zero, and an item already at zero is skipped without raising the
    /// event. For example, durability 1 with points 3 becomes 0, and the event still reports 3, the
    /// amount requested. The localization key is built from the lowercased type name, for example
    /// "gear/helmet".
    /// </summary>
    public void LoseDurability(EquipmentType type, int points = 1) {
        var slot = GetEquipmentSlot(type);
        if (slot == null || slot.equipment == null) {
            return;
        }

        var equipment = slot.equipment;
        if (equipment.durability <= 0) {
            return;
        }

        equipment.durability = Mathf.Max(0, equipment.durability - points);
        if (OnLoseDurability != null) {
            OnLoseDurability.Invoke(equipment, points);
        }

        string itemType = ScriptLocalization.Get($"gear/{equipment.equipmentType.ToString().ToLower()}");
        if (equipment.durability == 0) {
            UIManager.Show(WindowType.TopInfo, $"{itemType} {ScriptLocalization.terms.destroyed}!");
        }
    }

    /// <summary>
    /// Returns the spawned mesh's transform, not the bone's. It returns null when the slot has no
    /// mesh.
    /// </summary>
    public Transform GetEquipmentTransform(EquipmentType type) {
        var slot = GetEquipmentSlot(type);
        if (slot != null && slot.mesh != null) {
            return slot.mesh.transform;
        }
        return null;
    }

    private EquipmentSlot GetEquipmentSlot(EquipmentType type) {
        EquipmentSlot slot = null;
        if (slots.TryGetValue(type, out slot)) {
            return slot;
        }
        return null;
    }

    /// <summary>
    /// Lazy iteration in dictionary order that skips empty slots.
    /// </summary>
    public IEnumerable<EquipBehaviour> GetEquipment() {
        foreach (var kvp in slots) {
            var slot = kvp.Value;
            if (slot == null || slot.equipment == null) {
                continue;
            }
            yield return slot.equipment;
        }
    }

    public EquipBehaviour GetEquipment(EquipmentType type) {
        EquipmentSlot slot = null;
        if (slots.TryGetValue(type, out slot)) {
            return slot.equipment;
        }
        return null;
    }

    /// <summary>
    /// Hides or shows only the mesh. Stats, skills and the item's other effects stay applied.
    /// </summary>
    public void ToggleVisibility(EquipmentType type, bool show) {
        var slot = GetEquipmentSlot(type);
        if (slot.mesh == null) {
            return;
        }
        slot.mesh.SetActive(show);
    }

    /// <summary>
    /// Spawns a mesh under the slot's bone without changing the slot's state. The caller owns the
    /// returned object, which Unequip never destroys because it is not tracked.
    /// </summary>
    public GameObject Show(EquipmentType type, GameObject prefab, Vector3 offset, Vector3 rotation, Vector3 scale) {
        var slot = GetEquipmentSlot(type);
        if (slot == null) {
            return null;
        }

        var mesh = GameObject.Instantiate(prefab);
        mesh.transform.parent = slot.parent;
        mesh.transform.localRotation = Quaternion.Euler(rotation);
        mesh.transform.localPosition = offset;
        mesh.transform.localScale = scale;

        return mesh;
    }
}
