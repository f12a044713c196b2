using UnityEngine;

// The buggerfly's Friendly skill (BuggerflyBAI): a shield flies from the buggerfly to the ally and makes it immune for a while.
public class BuggerflyBShield : Skill {
    public GameObject shieldPrefab;
    public Vector3 shieldOffset = new Vector3(0f, 1f, 0f);
    public float flyDuration = 0.5f;

    protected override bool OnPostDelay() {
        var ally = target != null ? target.GetComponent<Character>() : null;
        if (ally == null || shieldPrefab == null) {
            return false;
        }
        ally.ApplyModifier(new BuggerflyBShieldModifier(0f, flyDuration, shieldPrefab, actor.transform.position, shieldOffset));
        return true;
    }
}
