/*
 * Turns a character into a chicken for a set time. Apply raises the Chicken state, adds a speed
 * bonus, strips equipment and blocks new equipment, hides the character's own model and parents a
 * chicken model in its place, then starts a per-frame timer. When the timer runs past duration or
 * the target dies, DeInit undoes each step, using the Effect, loadout and chicken instance that
 * Apply kept in fields.
 */
using UnityEngine;
using Extensions;
using System.Collections;
using DarkTonic.MasterAudio;
using Gameplay.UI;

public class ChickenModifier : Modifier {
    public GameObject chickenPrefab;
    public float duration;
    /// <summary>
    /// Added as an integer to the Speed attribute while the modifier lasts.
    /// </summary>
    public int speedUp;
    public GameObject effectInPrefab;
    public GameObject effectOutPrefab;

    /// <summary>
    /// Kept so that DeInit removes exactly the Effect that Apply added.
    /// </summary>
    private Effect effect;
    private CharacterLoadout loadout;
    private GameObject chicken;

    public ChickenModifier(float duration, int speedUp, GameObject chickenPrefab, GameObject effectInPrefab, GameObject effectOutPrefab) {
        this.duration = duration;
        this.speedUp = speedUp;
        this.chickenPrefab = chickenPrefab;
        this.effectInPrefab = effectInPrefab;
        this.effectOutPrefab = effectOutPrefab;
    }

    public override bool Apply() {

        if (!base.Apply()) {
            return false;
        }

        target.RaiseState(Character.State.Chicken);

        AttributeModifier speedIncrease = new AttributeModifier();
        speedIncrease.type = Attributes.Type.Speed;
        speedIncrease.value = speedUp;
    
        effect = new Effect();
        effect.Add(speedIncrease);
        target.AddEffect(effect);

        loadout = target.GetComponent<CharacterLoadout>();
        // Everything is unequipped before the listener is subscribed, so only equips made during
        // the effect reach the listener.
        loadout.UnequipAll();
        loadout.OnEquip += OnEquipListener;

        if (effectInPrefab != null) {
            // This local GameObject is separate from the effect field, which still holds the speed
            // Effect that DeInit removes.
            GameObject effect = MonoBehaviour.Instantiate(effectInPrefab, target.transform.position, Quaternion.identity);
            effect.transform.parent = target.transform;
        }

        Transform t = target.transform;
        // Only direct children are checked, by name. DeInit applies the same test to show the same
        // children again.
        for (int i = 0; i < t.childCount; i ++) {
            Transform child = t.GetChild(i);
            if (child != null) {
                if (child.name.Contains("hero") || child.name.Contains("hips_jnt")) {
                    child.gameObject.SetActive(false);
                }
            }
        }

        if (chickenPrefab != null) {
            chicken = MonoBehaviour.Instantiate(chickenPrefab, target.transform.position, target.transform.rotation);
            chicken.transform.parent = target.transform;
        }


        target.StartCoroutine(Chicken());
        return true;
    }

    /// <summary>
    /// Runs on each equip while the character is a chicken. It shows a top info message and
    /// unequips anything that is not default equipment, so only defaults stay.
    /// </summary>
    private void OnEquipListener(EquipBehaviour equipment) {
        UIManager.Show(WindowType.TopInfo, new object[] {  "Bwaaaaaaakk!" });

        // chicken hand.
        if (equipment != null && !loadout.IsDefault(equipment)) {
            loadout.Unequip(equipment);
        }
    }

    public override void DeInit() {

        Transform t = target.transform;

        if (effectOutPrefab != null) {
            GameObject effect = MonoBehaviour.Instantiate(effectOutPrefab, target.transform.position, Quaternion.identity);
            effect.transform.parent = target.transform;
        }


        if (chicken != null) {
            MonoBehaviour.Destroy(chicken);
        }

        for (int i = 0; i < t.childCount; i++) {
            Transform child = t.GetChild(i);
            if (child != null) {
                if (child.name.Contains("hero") || child.name.Contains("hips_jnt")) {
                    child.gameObject.SetActive(true);
                }
            }
        }

        target.RemoveState(Character.State.Chicken);
        target.RemoveEffect(effect);

        // Unsubscribing here ends the equip blocking. Without it the loadout would keep calling
        // this modifier after it ends.
        loadout.OnEquip -= OnEquipListener;
        base.DeInit();
    }

    IEnumerator Chicken() {

        float elapsed = 0.0f;
        // The check runs before each yield, so with duration 0 one frame still passes. With
        // duration 5 the loop stops on the first frame after the summed deltaTime exceeds 5, or at
        // once when the target is Dead.
        while (true) {

            if (elapsed > duration || target.state == Character.State.Dead) {
                break;
            }

            yield return null;
            elapsed += Time.deltaTime;
        }

        DeInit();
    }
}
