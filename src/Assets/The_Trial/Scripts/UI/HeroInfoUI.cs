/*
 * Slide-in panel that shows the active dungeon character's name, attributes, hitpoints, mana,
 * experience, damage range and backpack capacity. Init takes the character from Dungeon.active,
 * fills every label once and subscribes to the character's attribute-change event, which re-runs
 * the same fill. OnDestroy removes that subscription. Show slides the panel from slideFrom to
 * slideTo. Close first tells the parent through CloseCallback, then slides the panel back and
 * destroys it. Init must run before any attribute change can refresh the labels, since character
 * stays unset until then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class HeroInfoUI : UIPanel
{
    [Serializable]
    private class Labels
    {
        public TextMeshProUGUI name;
        public TextMeshProUGUI strength;
        public TextMeshProUGUI power;
        public TextMeshProUGUI health;
        public TextMeshProUGUI speed;
        public TextMeshProUGUI backpack;
        public TextMeshProUGUI damage;
        public TextMeshProUGUI crit;
        public TextMeshProUGUI armor;
        public TextMeshProUGUI block;
        public TextMeshProUGUI hitpoints;
        public TextMeshProUGUI mana;
        public TextMeshProUGUI exp;
        public TextMeshProUGUI level;
    }

    private UIPanel uiPanel;
    [SerializeField] private Labels labels;

    /// <summary>
    /// Set by Init and read by the change listener; OnDestroy unsubscribes only when it was set.
    /// </summary>
    private Character character;

    /// <summary>
    /// Set on the first Close so that later calls return at once instead of starting a second slide
    /// and a second Destroy.
    /// </summary>
    private bool closing = false;
    [SerializeField] private float slideDuration = 0.25f;
    [SerializeField] private Vector2 slideFrom = Vector2.zero;
    [SerializeField] private Vector2 slideTo = Vector2.zero;

    private void Awake()
    {
        if (labels == null)
        {
            Debug.LogError("No labels have been set");
        }
    }

    private void OnDestroy()
    {
        if (character != null)
        {
            character.OnAttributesChanged -= OnAttributesChangedListener;
        }
    }

    public override void Init()
    {
        character = Dungeon.active.Character;
        if (character == null)
        {
            Debug.LogError("Could not find character reference!");
        }

        UpdateHeroInfo(character);
        character.OnAttributesChanged += OnAttributesChangedListener;
    }

    public override void Show()
    {
        StartCoroutine(Slide(slideFrom, slideTo));
    }

    public override void Close(CloseActionArgs args)
    {
        if (closing) return;
        closing = true;

        // Inform parent about close event
        if (CloseCallback != null) CloseCallback(args);

        // The slide runs in reverse, and the object is destroyed only in the completion callback,
        // after the panel has left the screen.
        StartCoroutine(Slide(slideTo, slideFrom, () => Destroy(gameObject)));
    }

    /// <summary>
    /// Snaps to from, then moves by the fraction elapsed/slideDuration each frame, e.g. 0.1 s into
    /// a 0.25 s slide puts the panel 40% of the way. Unscaled time keeps it moving while the game
    /// is paused. The loop ends by setting to exactly, so the end position does not depend on frame
    /// timing.
    /// </summary>
    private IEnumerator Slide(Vector2 from, Vector2 to, System.Action callback = null)
    {
        var rt = GetComponent<RectTransform>();
        rt.anchoredPosition = from;
        float elapsed = 0.0f;

        while (true)
        {
            var t = Mathf.Clamp01(elapsed / slideDuration);
            if (t >= 1.0f) break;
            rt.anchoredPosition = Vector2.Lerp(from, to, t);
            yield return null;
            // Time is added after the yield, so the first frame is drawn at t = 0, exactly at
            // from.
            elapsed += Time.unscaledDeltaTime;
        }

        rt.anchoredPosition = to;
        if (callback != null) callback();
    }

    private void OnAttributesChangedListener()
    {
        if (character != null)
        {
            UpdateHeroInfo(character);
        }
    }

    private void UpdateHeroInfo(Character ch)
    {
        // Unity's bool conversion also rejects a destroyed character, not just null.
        if (!ch) return;

        labels.name.text = ch.name;

        var attrib = ch.GetAttributes();

        labels.strength.text = string.Format("{0:D}", attrib.strength);
        labels.power.text = string.Format("{0:D}", attrib.power);
        labels.health.text = string.Format("{0:D}", attrib.health);
        labels.speed.text = string.Format("{0:D}", attrib.speed);
        labels.hitpoints.text = string.Format("{0:D}/{1:D}", ch.hitpoints, ch.hitpointsMax);
        labels.mana.text = string.Format("{0:D}/{1:D}", ch.mana, ch.manaMax);
        // Shows current xp against the cumulative experience needed to reach the next level.
        labels.exp.text = string.Format("{0:D}/{1:D}", ch.xp, SheetUtils.heroExpCumulative(ch.level + 1));
        labels.level.text = string.Format("{0:D}", ch.level);

        int minDamage, maxDamage;
        // The damage attribute holds packed dice, which are unpacked to get their lowest and
        // highest roll.
        var dice = Dice.Unpack(attrib[Attributes.Type.Damage]);
        Dice.GetMinMax(dice, out minDamage, out maxDamage);
        // Keeps the displayed range from running backwards when the dice report a max below the
        // min.
        maxDamage = Mathf.Max(minDamage, maxDamage);

        // Strength is added to both ends, e.g. dice of 2-8 with strength 3 show "5-11".
        labels.damage.text = string.Format("{0:D}-{1:D}\n", minDamage + attrib.strength, maxDamage + attrib.strength);
        labels.crit.text = string.Format("{0:D}%", attrib.criticalChance);

        labels.armor.text = string.Format("{0:D}", attrib.armor);
        labels.block.text = string.Format("{0:D}%", attrib.blockChance);


        var inventory = Dungeon.active.Inventory;
        // With no inventory the backpack label keeps whatever text it had before.
        if (inventory)
        {
            labels.backpack.text = string.Format("{0:D}", inventory.Capacity);
        }
    }
}
