/*
 * Mirrors the dungeon inventory into a row of slot widgets and turns taps, long presses and drags
 * on them into game actions. Those actions are equipping, repairing and enchanting gear, casting
 * runes, using consumables, opening item popups and throwing items to the ground. Inventory add
 * and remove events fill and clear slots, with stackable items of the same name sharing one slot.
 * Loadout, combat and mana events refresh each widget's equipped, durability, cooldown and mana
 * display. A small drag state links the steps: tapping a material, rune or consumable makes its
 * slot Active so the next tap on a slot or on the world applies it, and dragging a slot's last
 * item out of the bar drops it. Selecting a rune or consumable slows game time until the selection
 * ends or the timer runs out.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using DataStore2;
using DarkTonic.MasterAudio;
using System;

public class ConsubarUI : MonoBehaviour
{
    /// <summary>
    /// Long-press popups choose among these three prefabs. Weapons and runes use the weapon popup,
    /// while rings, materials and consumables use the consumable popup. All other equipment uses
    /// the equipment popup.
    /// </summary>
    [SerializeField] private GameObject itemPopupContentWeapon;
    [SerializeField] private GameObject itemPopupContentEquipment;
    [SerializeField] private GameObject itemPopupContentConsumable;
    /// <summary>
    /// One instance of this background prefab is created for each unit of inventory capacity. The
    /// four per-type prefabs below are created inside a background only while that slot holds
    /// items.
    /// </summary>
    [SerializeField] private GameObject consubarSlotPrefab;
    [SerializeField] private GameObject consubarSlotEquipment;
    [SerializeField] private GameObject consubarSlotMaterial;
    [SerializeField] private GameObject consubarSlotRune;
    [SerializeField] private GameObject consubarSlotConsumable;

    /// <summary>
    /// Set in Awake when the dungeon level is 0 or below. While true, equipment slots show
    /// tap-to-equip and tap-to-unequip hints.
    /// </summary>
    private bool tutorial = false;

    /// <summary>
    /// A slot's background lives as long as the bar does. Its content widget is created when the
    /// first item arrives and destroyed when the last one leaves. Handlers act on the last entry of
    /// objs, so for a stack the most recently added item is the one used, dragged or inspected.
    /// </summary>
    private class ConsubarSlot
    {
        public MultiSpriteImage background;
        public ConsubarSlotUI content;
        public ItemType type;
        /// <summary>
        /// This is empty for a free slot. PopulateSlot stacks a new stackable item onto the first
        /// slot whose name equals the item's name.
        /// </summary>
        public string name = string.Empty;
        public List<InteractiveObject> objs = new List<InteractiveObject>();

        /// <summary>
        /// Emptiness is judged by the item list, not by the widget. ClearSlot resets both together,
        /// so a slot with no items also has no live content.
        /// </summary>
        public bool IsEmpty { get { return objs.Count == 0; } }
        public bool Contains(InteractiveObject other)
        {
            return objs.Contains(other);
        }
        /// <summary>
        /// Matches by GameObject because the loadout reports EquipBehaviour components, while the
        /// slot stores InteractiveObject components that sit on the same objects.
        /// </summary>
        public bool Contains(EquipBehaviour other)
        {
            return objs.Any(o => o.gameObject == other.gameObject);
        }
    }

    /// <summary>
    /// Slots keep creation order, so every FirstOrDefault search over them picks the leftmost
    /// match, for example the leftmost free slot.
    /// </summary>
    private List<ConsubarSlot> slots = new List<ConsubarSlot>();

    private DungeonInventory inventory;
    private Character character;
    private CombatBehaviour combat;
    private CharacterLoadout loadout;
    private CharacterBehaviour characterBehaviour;
    private UIPanel uiPanel;

    /// <summary>
    /// This is the time scale applied while a rune or consumable is selected, for example 0.5 for
    /// half speed.
    /// </summary>
    [SerializeField] private float slowdownScale = 0.5f;
    /// <summary>
    /// Measured in real, unscaled seconds by the Slowdown coroutine, so it is not stretched by the
    /// slowed time scale.
    /// </summary>
    [SerializeField] private float slowdownDuration = 3.5f;
    private Coroutine slowDownCoroutine;

    /// <summary>
    /// None means nothing is selected. Active means a slot was tapped and waits for a target tap.
    /// Dragging means an item was picked up and waits for pointer up. The obj field is read only by
    /// the pointer-up handler.
    /// </summary>
    private struct DragState
    {
        public enum State { None, Active, Dragging };
        public State state;
        public ConsubarSlot source;
        public InteractiveObject obj;
    }
    private DragState dragState = new DragState();


    /// <summary>
    /// Collects the inventory, character and component references that every listener uses, then
    /// builds one empty slot per unit of capacity. Without an active dungeon it returns early and
    /// leaves the references null, so OnEnable skips the guarded subscriptions.
    /// </summary>
    void Awake()
    {
        if (Dungeon.active == null) { return; }

        this.inventory = Dungeon.active.GetComponent<DungeonInventory>();
        if (this.inventory == null) { Debug.LogError("No dungeon inventory!"); }
        this.character = Dungeon.active.Character;
        if (this.character == null) { Debug.LogError("No character component!"); }
        this.combat = this.character.GetComponent<CombatBehaviour>();
        if (this.combat == null) { Debug.LogError("No combat!"); }
        this.loadout = this.character.GetComponent<CharacterLoadout>();
        if (this.loadout == null) { Debug.LogError("No loadout component!"); }
        this.characterBehaviour = this.character.GetComponent<CharacterBehaviour>();
        if (this.characterBehaviour == null) { Debug.LogError("No character behaviour component!"); }

        CreateEmptySlots(this.inventory.Capacity);

        this.tutorial = DungeonState.ddata.level <= 0;
    }

    /// <summary>
    /// The guarded subscriptions depend on what Awake found. Widget listeners are re-attached only
    /// for slots that currently have content, because OnDisable detached them and empty slots have
    /// no widget.
    /// </summary>
    void OnEnable()
    {
        if (this.inventory != null)
        {
            this.inventory.OnInventoryAdd += OnInventoryAddListener;
            this.inventory.OnInventoryRemove += OnInventoryRemoveListener;
            this.inventory.OnCapacityChanged += OnCapacityChangedListener;
        }

        if (this.combat != null)
        {
            this.combat.OnUseSkill += OnUseSkillListener;
        }

        if (this.character != null)
        {
            character.OnCharacterUseMana += OnManaChangedListener;
            character.OnCharacterReplenishMana += OnManaChangedListener;
        }

        if (this.loadout != null)
        {
            this.loadout.OnEquip += OnEquipListener;
            this.loadout.OnUnequip += OnUnequipListener;
            this.loadout.OnLoseDurability += OnLoseDurabilityListener;
        }

        foreach (var slot in this.slots)
        {
            if (slot.content == null) { continue; }
            RegisterSlotListeners(slot);
        }

        Interaction.Instance.OnInteractionTap += OnInteractionTapListener;
    }

    /// <summary>
    /// Mirrors OnEnable so that no handler fires while the bar is disabled. Slot widgets keep
    /// existing but lose their listeners until the bar is enabled again.
    /// </summary>
    void OnDisable()
    {
        Interaction.Instance.OnInteractionTap -= OnInteractionTapListener;

        if (this.inventory != null)
        {
            this.inventory.OnInventoryAdd -= OnInventoryAddListener;
            this.inventory.OnInventoryRemove -= OnInventoryRemoveListener;
            this.inventory.OnCapacityChanged -= OnCapacityChangedListener;
        }
        if (this.combat != null)
        {
            this.combat.OnUseSkill -= OnUseSkillListener;
        }
        if (this.character != null)
        {
            this.character.OnCharacterUseMana -= OnManaChangedListener;
            this.character.OnCharacterReplenishMana -= OnManaChangedListener;
        }
        if (this.loadout != null)
        {
            this.loadout.OnEquip -= OnEquipListener;
            this.loadout.OnUnequip -= OnUnequipListener;
            this.loadout.OnLoseDurability -= OnLoseDurabilityListener;
        }

        foreach (var slot in this.slots)
        {
            if (slot.content == null) { continue; }
            UnregisterSlotListeners(slot);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Drives the shared Interaction instance each frame. Its tap event is the one handled by
        // OnInteractionTapListener.
        Interaction.Instance.Update();
        Interaction.Instance.Process();
    }

    /// <summary>
    /// Grows the list only from its current count up to the new capacity, so existing slots and
    /// their content are kept. For example, with 6 slots and a capacity of 8, two backgrounds are
    /// created at indices 6 and 7. Their content stays null until PopulateSlot fills them.
    /// </summary>
    private void CreateEmptySlots(int capacity)
    {
        if (this.slots == null) { this.slots = new List<ConsubarSlot>(); }
        this.slots.Capacity = capacity;
        if (capacity < this.slots.Count) { Debug.LogError("Trying to decrease capacity, not possible!"); }
        for (int i = slots.Count; i < capacity; i++)
        {
            GameObject slot = Instantiate(this.consubarSlotPrefab, this.transform, false);
            slots.Add(new ConsubarSlot { background = slot.GetComponentInChildren<MultiSpriteImage>(), content = null });
        }
    }

    /// <summary>
    /// Re-runs slot creation, which adds backgrounds only for the newly available capacity.
    /// </summary>
    private void OnCapacityChangedListener()
    {
        CreateEmptySlots(this.inventory.Capacity);
    }

    /// <summary>
    /// Applies an item's side effects before showing it. A rune's skill is added to combat, and
    /// equipment that still carries an owner id is equipped again without the flag used for player
    /// taps. If every slot is taken, the error is logged and the item stays in the inventory with
    /// no widget.
    /// </summary>
    private void OnInventoryAddListener(InteractiveObject obj)
    {
        if (obj.type == ItemType.Rune) ///specific handling if the picked up object is a rune behaviour
        {
            RuneBehaviour rune = obj.GetComponent<RuneBehaviour>();
            Skill skill = rune.GetSkill();
            this.combat.AddSkill(skill);
        }
        else if (obj.type == ItemType.Equipment) ///specific handling if the picked up object is equipment behaviour
        {
            EquipBehaviour equip = obj.GetComponent<EquipBehaviour>();
            bool isEquipped = !string.IsNullOrEmpty(equip.equippedBy);
            if (isEquipped)
            {
                this.loadout.Equip(equip, false);
            }
        }

        ConsubarSlot slot;
        if (!PopulateSlot(obj, out slot))
        { ///no slot for the item in consubar
            Debug.LogError("Could not create slot for item " + obj.name);
            return;
        }
    }

    /// <summary>
    /// Undoes what adding the item did. It finds the slot holding the object, drops the object,
    /// then unequips equipment or removes a rune's skill.
    /// </summary>
    private void OnInventoryRemoveListener(InteractiveObject obj)
    {
        ConsubarSlot slot = this.slots.FirstOrDefault(s => s.Contains(obj));
        if (slot == null)
        {
            Debug.LogError("Could not find '" + obj.name + "' in consubar");
            return;
        }

        // Removing the object before updating the counter makes the display show the remaining
        // count, so a stack of 3 shows 2.
        slot.objs.Remove(obj);

        if (obj.type == ItemType.Equipment) ///if we're removing equipped item, need to unequip it
        {
            EquipBehaviour equip = obj.GetComponent<EquipBehaviour>();
            bool isEquipped = !string.IsNullOrEmpty(equip.equippedBy);
            if (isEquipped)
            {
                this.loadout.Unequip(equip);
                // Clearing the owner stops OnInventoryAddListener from equipping the item again if
                // it returns to the inventory.
                equip.equippedBy = null;
            }
        }
        else if (obj.type == ItemType.Rune) ///Need to remove the skill too if the removed item is a rune
        {
            RuneBehaviour rune = obj.GetComponent<RuneBehaviour>();
            this.combat.RemoveSkill(rune.GetSkill());
        }

        if (DungeonInventory.IsStackable(obj.type))
        {
            slot.content.UpdateStackCounter(slot.objs.Count);
        }

        // When the last item leaves, the widget is destroyed and the slot is reset so it counts as
        // empty again.
        if (slot.objs.Count == 0) { ClearSlot(slot); }
    }

    /// <summary>
    /// Stackable items first join the leftmost slot with the same name, which only bumps its
    /// counter; for example, a second item of the same name makes the counter read 2. Otherwise the
    /// leftmost empty slot takes the item, gets a widget for its type, and is set up with sprite,
    /// durability, equipped state, mana or counter. Returns false only when no slot matches and
    /// none is empty.
    /// </summary>
    private bool PopulateSlot(InteractiveObject obj, out ConsubarSlot slot)
    {
        if (DungeonInventory.IsStackable(obj.type))
        {
            slot = this.slots.FirstOrDefault(s => s.name == obj.name);
            if (slot != null)
            {
                slot.objs.Add(obj);
                slot.content.UpdateStackCounter(slot.objs.Count);
                return true;
            }
        }

        slot = this.slots.FirstOrDefault(s => s.IsEmpty);
        if (slot == null) { return false; }

        slot.name = obj.name;
        slot.type = obj.type;
        slot.objs.Add(obj);
        // The widget is created here, inside the slot's background, so later updates need a
        // non-empty slot.
        slot.content = AddContent(slot, obj.type);
        slot.content.UpdateSprite(obj.name);
        if (obj.type == ItemType.Equipment)
        {
            EquipBehaviour equip = obj.GetComponent<EquipBehaviour>();
            bool isEquipped = !string.IsNullOrEmpty(equip.equippedBy);
            // Rings hide the durability bar, while every other kind of equipment shows it.
            if (equip.equipmentType == EquipmentType.Ring)
            {
                slot.content.ToggleDurability(false);
            }
            else
            {
                slot.content.ToggleDurability(true);
            }
            slot.content.UpdateDurability(equip.durability, equip.max_durability);
            slot.content.UpdateEquipped(isEquipped);
            slot.content.UpdateElemental(equip.elementalType);

            //Show info indicators for equipped items
            if (this.tutorial)
            {
                if (isEquipped)
                {
                    slot.content.ShowInfo(ScriptLocalization.phrases.tap_to_unequip, true);
                }
                else
                {
                    slot.content.ShowInfo(ScriptLocalization.phrases.tap_to_equip, true);
                }
            }
        }
        if (obj.type == ItemType.Material)
        {
            slot.content.UpdateStackCounter(slot.objs.Count);
        }
        else if (obj.type == ItemType.Rune)
        {
            RuneBehaviour rune = obj.GetComponent<RuneBehaviour>();
            Skill skill = rune.GetSkill();
            // The widget receives both current mana and the skill's cost, so it can show whether
            // the rune is affordable.
            slot.content.UpdateMana(this.character.mana, skill.manaCost);
            slot.content.UpdateCooldown(skill);
        }
        else if (obj.type == ItemType.Consumable)
        {
            slot.content.UpdateStackCounter(slot.objs.Count);
        }

        // Listeners are attached only when a new widget is made. The stacking path above reuses a
        // widget that is already subscribed, so it returns without registering again.
        RegisterSlotListeners(slot);

        return true;
    }

    /// <summary>
    /// Detaches listeners before destroying the widget so no events reach a dead widget. Name and
    /// type are reset so stack matching ignores the slot and the equipment-target loops skip it.
    /// </summary>
    private void ClearSlot(ConsubarSlot slot)
    {
        UnregisterSlotListeners(slot);
        slot.content.Clear();
        Destroy(slot.content.gameObject);
        slot.name = string.Empty;
        slot.type = ItemType.Unknown;
        slot.objs.Clear();
    }

    private void RegisterSlotListeners(ConsubarSlot slot)
    {
        slot.content.OnSlotClickEvent += OnSlotClickEventListener;
        slot.content.OnSlotLongPressEvent += OnSlotLongPressEventListener;
        slot.content.OnSlotDragBeginEvent += OnSlotDragBeginEventListener;
        slot.content.OnSlotPointerUpEvent += OnSlotPointerUpEventListener;
    }

    private void UnregisterSlotListeners(ConsubarSlot slot)
    {
        slot.content.OnSlotClickEvent -= OnSlotClickEventListener;
        slot.content.OnSlotLongPressEvent -= OnSlotLongPressEventListener;
        slot.content.OnSlotDragBeginEvent -= OnSlotDragBeginEventListener;
        slot.content.OnSlotPointerUpEvent -= OnSlotPointerUpEventListener;
    }

    /// <summary>
    /// Passing null, or the slot that is already selected, cancels the selection. That hides the
    /// indicators, resets the drag state and ends any slowdown, which restores a time scale of 1.
    /// Any other slot becomes the Active source. Its last item's consumable component is passed to
    /// the dungeon's indicator display, and that component may be absent for materials and runes.
    /// </summary>
    private void SetActiveSlot(ConsubarSlot slot)
    {
        if (slot == null || slot == this.dragState.source)
        { ///cancle consumable
            Dungeon.active.ShowInteractiveIndicators(null);
            this.dragState.source = null;
            this.dragState.state = DragState.State.None;
            StopSlowdown();
        }
        else
        {
            ///Highlight only area of effect for active consumables
            InteractiveObject activeObj = slot.objs.Last();
            ConsumableBehaviour consumable = activeObj.GetComponent<ConsumableBehaviour>();
            Dungeon.active.ShowInteractiveIndicators(consumable);

            this.dragState.source = slot;
            this.dragState.state = DragState.State.Active;
        }
    }

    /// <summary>
    /// The caller has already removed the material from the inventory. A Normal stone adds 5
    /// durability, capped at the maximum: 3/10 becomes 8/10, and 8/10 becomes 10/10. A Poisoned
    /// stone changes no stats. Any other type replaces the equipment's elemental type. The repair
    /// sound plays in all three cases.
    /// </summary>
    private void UseMaterial(EquipBehaviour equip, InteractiveObject obj, MaterialBehaviour material)
    {
        obj.deleted = true; //material is dissolved on use

        if (material.DamageType == DamageType.Normal)
        { ///Use Repair stones to restore durability
            equip.durability = Mathf.Min(equip.durability + 5, equip.max_durability);
        }
        else if (material.DamageType != DamageType.Poisoned)
        { ///Use elemental stones to enchant equipment with elemental behaviour

            bool isEquipped = this.loadout.IsEquipped(equip);
            // Equipped gear is unequipped first and equipped again after the stat reset, so the
            // loadout drops the old stats and applies the recalculated ones.
            if (isEquipped) { this.loadout.Unequip(equip); }

            equip.elementalType = material.DamageType;
            equip.ResetBaseStats(); //Recalculating has to be done after elemental damage updates

            if (isEquipped) { this.loadout.Equip(equip, true); }
        }

        //Audio
        MasterAudio.PlaySound3DAtVector3(AudioParameters.Repair, character.transform.position);
    }

    /// <summary>
    /// The item is removed from the inventory first, and that removal clears or decrements its slot
    /// through the remove listener. If removal fails, the item stays where it is. Otherwise it is
    /// reactivated at the hero's position and handed to the dungeon.
    /// </summary>
    private void ThrowToGround(InteractiveObject obj)
    {
        if (!inventory.RemoveFromInventory(obj))
        {
            Debug.LogError("Could not remove " + obj.name + " from inventory!");
            return;
        }

        GameObject go = obj.gameObject;
        go.SetActive(true);

        go.transform.position = this.character.transform.position;
        Dungeon.active.ThrowToGround(obj);
    }

    /// <summary>
    /// Refreshes each slot from its last item. A wand's mana display is updated, and if the wand is
    /// equipped while its cost exceeds current mana, it is unequipped and its owner cleared; for
    /// example, mana 2 against a cost of 3 unequips it. Rune slots update their mana display and
    /// are shown as inactive once mana reaches 0 or less.
    /// </summary>
    private void OnManaChangedListener(int amount)
    {
        foreach (var slot in this.slots)
        {
            InteractiveObject lastObj = slot.objs.LastOrDefault();
            if (lastObj == null) { continue; }
            if (lastObj.type == ItemType.Equipment)
            {
                var equip = lastObj.GetComponent<EquipBehaviour>();
                if (equip.weaponType == WeaponType.Wand)
                {
                    slot.content.UpdateMana(this.character.mana, equip.manaCost);
                    if (!string.IsNullOrEmpty(equip.equippedBy) && equip.manaCost > character.mana)
                    {
                        this.loadout.Unequip(equip);
                        equip.equippedBy = null;
                    }
                }
            }
            if (lastObj.type == ItemType.Rune)
            {
                var rune = lastObj.GetComponent<RuneBehaviour>();
                var skill = rune.GetSkill();
                if (skill != null)
                {
                    slot.content.UpdateMana(this.character.mana, skill.manaCost);
                    if (this.character.mana <= 0) { slot.content.UpdateActive(false, true); }
                }
            }
        }
    }

    /// <summary>
    /// Only rune slots whose skill is the very same Skill object that was used refresh their
    /// cooldown display.
    /// </summary>
    private void OnUseSkillListener(Skill skill)
    {
        foreach (var slot in this.slots)
        {
            var lastObj = slot.objs.LastOrDefault();
            if (lastObj == null) { continue; }
            if (lastObj.type != ItemType.Rune) { continue; }
            var rune = lastObj.GetComponent<RuneBehaviour>();
            if (skill == rune.GetSkill())
            {
                slot.content.UpdateCooldown(skill);
            }
        }
    }

    /// <summary>
    /// Only the equipped display and the tutorial hint change; stats are handled by the loadout
    /// itself.
    /// </summary>
    private void OnEquipListener(EquipBehaviour equip)
    {
        ConsubarSlot slot = this.slots.Find((ConsubarSlot s) => { return s.Contains(equip); });
        if (slot != null)
        {
            slot.content.UpdateEquipped(true);
            if (this.tutorial)
            {
                slot.content.ShowInfo(ScriptLocalization.phrases.tap_to_unequip, true);
            }
        }
    }

    private void OnUnequipListener(EquipBehaviour equip)
    {
        ConsubarSlot slot = this.slots.Find((ConsubarSlot s) => { return s.Contains(equip); });
        if (slot != null)
        {
            slot.content.UpdateEquipped(false);
            if (this.tutorial)
            {
                slot.content.ShowInfo(ScriptLocalization.phrases.tap_to_equip, true);
            }
        }
    }

    /// <summary>
    /// After updating the bar, equipment that reaches exactly 0 durability is removed from the
    /// inventory and hidden. That removal runs OnInventoryRemoveListener, which unequips the item
    /// and clears or decrements its slot.
    /// </summary>
    private void OnLoseDurabilityListener(EquipBehaviour equip, int points)
    {
        ConsubarSlot slot = this.slots.Find((ConsubarSlot s) => { return s.Contains(equip); });
        if (slot == null) { return; }
        slot.content.UpdateDurability(equip.durability, equip.max_durability);
        if (equip.durability == 0)
        {
            var interactive = equip.GetComponent<InteractiveObject>();
            if (this.inventory.RemoveFromInventory(interactive))
            {
                interactive.gameObject.SetActive(false);
            }
        }
    }

    #region Consubar Slot Content
    /// <summary>
    /// Picks the widget prefab for the item type. Unknown types log an error and return null, and
    /// no widget is created for them.
    /// </summary>
    private ConsubarSlotUI AddContent(ConsubarSlot slot, ItemType type)
    {
        GameObject prefab = null;
        switch (type)
        {
            case ItemType.Equipment:
                prefab = this.consubarSlotEquipment;
                break;
            case ItemType.Material:
                prefab = this.consubarSlotMaterial;
                break;
            case ItemType.Rune:
                prefab = this.consubarSlotRune;
                break;
            case ItemType.Consumable:
                prefab = this.consubarSlotConsumable;
                break;
            default:
                Debug.LogError("Coult not find prefab for type: " + type);
                break;
        }

        if (prefab == null) { return null; }

        // Parenting the widget under the background's RectTransform puts it inside that slot. The
        // widget also gets a reference to the background for its own use.
        GameObject go = Instantiate(prefab, slot.background.rectTransform, false);
        ConsubarSlotUI content = go.GetComponent<ConsubarSlotUI>();
        content.SetBackground(slot.background.rectTransform, slot.background);

        return content;
    }
    #endregion


    #region Slowdown
    /// <summary>
    /// Stops any running slowdown and starts a new one, so selecting again restarts the full
    /// duration instead of adding to it.
    /// </summary>
    private void Slowdown()
    {
        if (this.slowDownCoroutine != null) { StopCoroutine(this.slowDownCoroutine); }
        this.slowDownCoroutine = StartCoroutine(Slowdown(slowdownDuration, slowdownScale));
    }

    /// <summary>
    /// The speed-up sound plays only when a slowdown was still running. The game time is set back
    /// to 1 in every case.
    /// </summary>
    private void StopSlowdown()
    {
        if (this.slowDownCoroutine != null)
        {
            StopCoroutine(this.slowDownCoroutine);
            MasterAudio.PlaySound3DAtVector3(AudioParameters.Speedup, Camera.main.transform.position);
        }
        this.slowDownCoroutine = null;
        GameState.SetGameTime(1f);
    }

    /// <summary>
    /// Elapsed time uses unscaled delta time, so the duration counts real seconds. With 3.5 seconds
    /// at a scale of 0.5, about 1.75 seconds of game time pass. Clearing the handle at the end
    /// stops StopSlowdown from playing the speed-up sound a second time.
    /// </summary>
    private IEnumerator Slowdown(float duration, float scale)
    {
        GameState.SetGameTime(scale);
        MasterAudio.PlaySound3DAtVector3(AudioParameters.Slowdown, Camera.main.transform.position);
        float elapsed = 0;
        while (elapsed < duration)
        {
            yield return null;
            elapsed += Time.unscaledDeltaTime;
        }
        GameState.SetGameTime(1f);
        MasterAudio.PlaySound3DAtVector3(AudioParameters.Speedup, Camera.main.transform.position);
        this.slowDownCoroutine = null;
    }
    #endregion

    /// <summary>
    /// A world tap does one of three things in order. It closes open panels and nothing else,
    /// unless the welcome dialog is found. Otherwise, with an Active selection, it applies the
    /// selected item at the tap position. With no selection, it passes the plain tap to the
    /// dungeon.
    /// </summary>
    private void OnInteractionTapListener(Vector3 position)
    {
        if (Dungeon.active == null) { return; }
        // checks whether ther's a panel open and will close it if so
        if (!UIManager.ControlOverUI && UIManager.HasOpenPanels)
        {
            // check because the welcom back dialog should stay open until OK button is pressed
            if (GameObject.Find("GUI/UI Layer/PopupPanel(Clone)/WelcomeHeroContent(Clone)") != null)
                return;

            UIManager.Close(CloseActionArgs.Cancel);
            return;
        }

        if (this.dragState.state == DragState.State.Active)
        {
            var slot = this.dragState.source;
            var obj = slot.objs.Last();
            obj.gameObject.SetActive(true); //enable the object for consumable behaviour to receive Trigger events (and not contained in consubar anymore)
            // Consumables and materials leave the inventory only when the dungeon reports the tap
            // as a use. Runes are not removed here.
            if (Dungeon.active.TapInteractive(position, obj, false))
            {///use consumable (e.g. : trap, rock)
                if (obj.type == ItemType.Consumable || obj.type == ItemType.Material)
                {
                    // remove items when using them
                    if (!this.inventory.RemoveFromInventory(obj))
                    {
                        Debug.LogError("Could not remove " + obj.name + " from inventory!");
                    }
                }
            }
            // If the item did not end up in the world, it is hidden again so it keeps matching its
            // inventory state.
            if (!obj.InWorld) { obj.gameObject.SetActive(false); }

            // Highlights are cleared and the selection cancelled whether or not the item was used,
            // so a missed tap also ends the selection and the slowdown.
            for (int i = 0; i < slots.Count; i++)
            {
                if (slots[i].content != null)
                {
                    slots[i].content.UpdateActive(false);
                }
            }
            SetActiveSlot(null);

        }
        else
        {
            // check for interactive items
            Dungeon.active.TapInteractive(position, null);
        }
    }

    /// <summary>
    /// The release that ends a long press is ignored. A tap while a popup is open only closes the
    /// popup. Otherwise every highlight is cleared, tapping the selected slot again cancels it, and
    /// the tapped slot's last item decides the action.
    /// </summary>
    private void OnSlotClickEventListener(ConsubarSlotUI slotUI)
    {
        ConsubarSlot slot = this.slots.FirstOrDefault(s => s.content == slotUI);
        if (slot != null)
        {
            if (slotUI.LongPress) { return; } ///it was not a click, 
            if (this.uiPanel != null) { UIManager.Close(this.uiPanel, CloseActionArgs.Cancel); return; } //subevent handling

            //deactivate all slot highlights
            for (int i = 0; i < slots.Count; i++)
            {
                if (slots[i].content != null)
                {
                    slots[i].content.UpdateActive(false);
                }
            }

            ///Tap whilst dragging something => Either close/cancel or execute on active object (e.g: spell target)
            if (this.dragState.state == DragState.State.Active && slot == this.dragState.source)
            { ///closing the current actived slot 
                SetActiveSlot(null);
                return;
            }

            ///Check if source is dragged (e.g: material stone => use it to repair weapon or enchant elemental damage)
            ConsubarSlot sourceSlot = null;
            if (this.dragState.state == DragState.State.Active)
            { ///tapping on this consubar while we are in the process of applying an item (e.g: material onto equipment)
                sourceSlot = this.dragState.source;
            }

            var obj = slot.objs.Last(); ///get latest populated object
            if (obj.type == ItemType.Equipment)
            { ///For equipments, first check for item application (e.g: repair/enchant) and canceleation 
                var equip = obj.GetComponent<EquipBehaviour>();
                if (sourceSlot != null && sourceSlot.type == ItemType.Material)
                { ///We're dragging something (i.e: a repair stone / elemental stone)
                    var sourceObj = sourceSlot.objs.Last();
                    var material = sourceObj.GetComponent<MaterialBehaviour>();
                    if (material != null)
                    {
                        // Non-Normal stones apply only to weapons, while Normal stones apply to
                        // any equipment. The material is applied only after its removal from the
                        // inventory succeeds, and the widget and open UI are refreshed afterwards.
                        bool weaponBoost = material.DamageType != DamageType.Normal && equip.equipmentType == EquipmentType.Weapon;
                        bool armorRepair = material.DamageType == DamageType.Normal;
                        if (armorRepair || weaponBoost)
                        {
                            if (this.inventory.RemoveFromInventory(sourceObj))
                            {
                                UseMaterial(equip, sourceObj, material);
                                slot.content.UpdateDurability(equip.durability, equip.max_durability);
                                slot.content.UpdateElemental(equip.elementalType);
                                UIManager.UpdateContent();
                            }
                            else
                            {
                                Debug.LogError("Could not remove material " + sourceSlot.name + " from inventory");
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("No material attached to source " + sourceObj.name);
                    }
                }
                else if (equip.manaCost <= this.character.mana)
                {
                    // only equip equippable items
                    if( equip.equipmentType == EquipmentType.Ring || equip.durability != 0)
                    {
                        // The owner id is set before calling Equip. When Equip returns an item,
                        // that returned item's owner is cleared.
                        equip.equippedBy = DungeonState.hdata.id;
                        equip = loadout.Equip(equip, true);
                        if (equip != null)
                        {///prevent desync of wand's owner
                            equip.equippedBy = null;
                        }
                    }
                }
                //cancel current active selection after equipping just now and/or using consumable on a given target
                SetActiveSlot(null);
            }
            else if (obj.type == ItemType.Material)
            { ///Similar to equipment selection, need to highlight appropriate targets (e.g: for weapon damage-enchantment vs armor slots for repairs)
                var material = obj.GetComponent<MaterialBehaviour>();
                if (material == null)
                {
                    Debug.LogError("No material attached to " + obj.name);
                    return;
                }

                slot.content.UpdateActive(true);

                if (material.DamageType == DamageType.Normal)
                {
                    slot.content.ShowInfo(ScriptLocalization.phrases.tap_gear, false);
                    for (int i = 0; i < slots.Count; i++)
                    {
                        if (slots[i].type == ItemType.Equipment)
                        {///All equipments that can receive repairs show indicators
                            slots[i].content.SetTarget();
                        }
                    }
                }
                else
                {
                    slot.content.ShowInfo(ScriptLocalization.phrases.tap_weapon, false);
                    for (int i = 0; i < slots.Count; i++)
                    {
                        if (slots[i].type == ItemType.Equipment)
                        {///Filter for equipments that can receive elementa enchantment (restricted to weapons)
                            var lastObj = slots[i].objs.Last();
                            if (lastObj == null) { continue; }
                            var equipment = lastObj.GetComponent<EquipBehaviour>();
                            if (equipment == null) { continue; }
                            if (equipment.equipmentType == EquipmentType.Weapon)
                            {
                                slots[i].content.SetTarget();
                            }
                        }
                    }
                }

                // This always selects the slot here, because tapping the already selected slot
                // returned earlier.
                SetActiveSlot(slot); //this will highlight indicators on the equipments
            }
            else if (obj.type == ItemType.Rune)
            {
                var rune = obj.GetComponent<RuneBehaviour>();
                var skill = rune.GetSkill();
                if (!skill.CanUse(this.character.mana)) { return; }
                slot.content.UpdateActive(true);
                slot.content.ShowInfo(ScriptLocalization.phrases.tap_target, false);
                Slowdown();

                SetActiveSlot(slot);
            }
            else if (obj.type == ItemType.Consumable)
            {
                slot.content.UpdateActive(true); ///just highlight what's to be active
                var consumable = obj.GetComponent<ConsumableBehaviour>();
                if (consumable != null)
                {
                    Slowdown();
                    if (consumable.type == ConsumableType.Trap)
                    {
                        slot.content.ShowInfo(ScriptLocalization.phrases.tap_floor, false);
                    }
                    else if (consumable.type == ConsumableType.Potion)
                    {
                        slot.content.ShowInfo(ScriptLocalization.phrases.tap_hero, false);
                    }
                    else if (consumable.type == ConsumableType.Rock)
                    {
                        slot.content.ShowInfo(ScriptLocalization.phrases.tap_rock, false);
                    }
                    else if (consumable.type == ConsumableType.Pebble)
                    {
                        slot.content.ShowInfo(ScriptLocalization.phrases.tap_floor_or_trap, false);
                    }
                    else if (consumable.type == ConsumableType.JustEnemies)
                    {
                        slot.content.ShowInfo(ScriptLocalization.phrases.tap_target, false);
                    }
                }

                SetActiveSlot(slot);
            }
            return;
        }
    }

    /// <summary>
    /// Opens the popup for the slot's last item using the prefab chosen by type. An ongoing drag is
    /// reset first. The close callback clears uiPanel, which the click handler uses to tell whether
    /// a popup is still open.
    /// </summary>
    private void OnSlotLongPressEventListener(ConsubarSlotUI slotUI)
    {
        ConsubarSlot slot = this.slots.FirstOrDefault(s => s.content == slotUI);
        if (slot != null)
        {
            InteractiveObject obj = slot.objs.Last();
            GameObject prefab = null;
            switch (obj.type)
            {
                case ItemType.Equipment:
                    {
                        var equip = obj.GetComponent<EquipBehaviour>();
                        if (equip != null)
                        {
                            if (equip.equipmentType == EquipmentType.Weapon) { prefab = this.itemPopupContentWeapon; }
                            else if (equip.equipmentType == EquipmentType.Ring) { prefab = this.itemPopupContentConsumable; }
                            else { prefab = this.itemPopupContentEquipment; }
                        }
                    }
                    break;
                case ItemType.Rune:
                    prefab = this.itemPopupContentWeapon;
                    break;
                case ItemType.Material:
                    prefab = this.itemPopupContentConsumable;
                    break;
                case ItemType.Consumable:
                    prefab = this.itemPopupContentConsumable;
                    break;
                default:
                    Debug.LogError("No popup content for type: " + obj.type);
                    break;
            }

            if (prefab != null)
            {
                if (this.dragState.state == DragState.State.Dragging)
                { //Reset drag if opening popup menu
                    this.dragState.source = null;
                    this.dragState.state = DragState.State.None;
                }
                this.uiPanel = UIManager.Show(WindowType.Popup, prefab, (CloseActionArgs args) =>
                {
                    this.uiPanel = null;
                }, obj);
            }
        }
    }

    /// <summary>
    /// Starting a second drag while one is running is ignored. A rune whose skill is currently in
    /// use cannot be dragged. Any Active selection is cancelled before the drag starts.
    /// </summary>
    private void OnSlotDragBeginEventListener(ConsubarSlotUI slotUI)
    {
        if (this.dragState.state == DragState.State.Dragging) { return; } //prevent double dragging (prevents a UI bug)

        ConsubarSlot slot = this.slots.FirstOrDefault(s => s.content == slotUI);
        if (slot != null)
        {
            InteractiveObject dragObj = slot.objs.Last();

            //cannot drag rune if spell is being used
            if (dragObj.type == ItemType.Rune && this.combat.IsUsingSkill())
            {
                RuneBehaviour rune = dragObj.GetComponent<RuneBehaviour>();
                if (rune != null)
                {
                    if (combat.IsSkillInUse(rune.GetSkill()))
                    {
                        return;
                    }
                }
            }

            if (this.dragState.state == DragState.State.Active)
            {
                //deactivate all slot highlights
                for (int i = 0; i < slots.Count; i++)
                {
                    if (slots[i].content != null)
                    {
                        slots[i].content.UpdateActive(false);
                    }
                }

                SetActiveSlot(null);
            }

            // The item is only removed visually here and stays in the slot's list until pointer up
            // decides. A single item blanks the sprite, and a stack shows one fewer, so 3 displays
            // as 2.
            if (slot.objs.Count <= 1)
            {
                slot.content.UpdateSprite(null);

            }
            else
            {
                slot.content.UpdateStackCounter(slot.objs.Count - 1);
            }

            this.dragState.obj = dragObj;
            this.dragState.source = slot;
            this.dragState.state = DragState.State.Dragging;
            ConsubarCursorUI.Show(dragObj);

            //close active popup
            if (this.uiPanel != null) { UIManager.Close(this.uiPanel, CloseActionArgs.Cancel); }
        }
        else
        {
            Debug.LogError("Trying to drag empty slot");
        }
    }

    /// <summary>
    /// Acts only while a drag is in progress. The drag state is reset before the drop is applied.
    /// </summary>
    private void OnSlotPointerUpEventListener(ConsubarSlotUI slotUI, GameObject target)
    {
        if (this.dragState.state != DragState.State.Dragging) { return; }
        ConsubarCursorUI.Hide();

        ConsubarSlot source = dragState.source;
        InteractiveObject dragObj = dragState.obj;

        this.dragState.source = null;
        this.dragState.state = DragState.State.None;

        // Unity's object truth test counts a null or destroyed target as no target. The item is
        // then thrown, and the inventory removal updates the slot through the remove listener.
        if (!target)
        { ///Object dragged out of consubar area => Throwing to ground
            ThrowToGround(dragObj);

            MasterAudio.PlaySound3DAtVector3(AudioParameters.ThrowItem, character.transform.position);
        }
        else
        {
            // Dropping onto a target restores what drag-begin hid: the sprite for a single item,
            // or the full count for a stack.
            if (source.objs.Count <= 1)
            {
                source.content.UpdateSprite(dragObj.name);
            }
            else
            {
                source.content.UpdateStackCounter(source.objs.Count);
            }
        }
    }
}
