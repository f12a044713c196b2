/*
 * While enabled, registers a listener on the sibling InteractiveIndicator's OnUse event that
 * returns true for every user; disabling removes it.
 */
using UnityEngine;

public class HeroIndicator : MonoBehaviour
{
    private InteractiveIndicator indicator;

    private void Awake()
    {
        this.indicator = this.GetComponent<InteractiveIndicator>();
        if (this.indicator == null)
        {
            Debug.LogError("No InteractiveIndicator found!");
        }
    }

    private void OnEnable()
    {
        this.indicator.OnUse += this.OnUseListener;
    }

    private void OnDisable()
    {
        // Unsubscribing here keeps handlers from stacking across enable cycles.
        this.indicator.OnUse -= this.OnUseListener;
    }

    private bool OnUseListener(GameObject user)
    {
        return true;
    }
}
