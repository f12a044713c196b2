/*
 * Potion that, when used on a character, applies an UberModifier built from the inspector
 * settings: effect prefab, duration, scale, two curves with their durations, and a sound. It then
 * marks itself deleted. If the target is not a character, or IsAny reports a state from
 * Character.State.All, a cant_drink message is shown and the use is refused.
 */
using UnityEngine;

public class UberPotion : MonoBehaviour
{
    #region Fields

    public GameObject effectPrefab;
    public float duration;
    public float scale;
    public float targetCurveDuration;
    public float restoreCurveDuration;
    public AnimationCurve targetCurve = AnimationCurve.Linear(0, 0, 1, 1);
    public AnimationCurve restoreCurve = AnimationCurve.Linear(0, 0, 1, 1);
    public AudioParameters audio;

    private InteractiveObject potion;

    #endregion

    #region Unity

    private void Awake()
    {
        potion = GetComponent<InteractiveObject>();
        if (potion == null)
        {
            Debug.LogError("No InteractiveObject found!");
        }
    }

    private void OnEnable()
    {
        if (potion != null)
        {
            potion.OnUseWith += OnUseWithListener;
        }
    }

    private void OnDisable()
    {
        if (potion != null)
        {
            potion.OnUseWith -= OnUseWithListener;    
        }
    }

    #endregion

    #region Listener

    private bool OnUseWithListener(InteractiveObject interactiveObject, GameObject user, Target target)
    {
        var character = target.asCharacter();
        if (character != null && !character.IsAny(Character.State.All))
        {
            UberModifier modifier = new UberModifier(effectPrefab, duration, scale, targetCurveDuration, restoreCurveDuration, targetCurve, restoreCurve, audio);
            character.ApplyModifier(modifier);

            // The potion is only flagged deleted here; the true return reports a successful use to
            // the OnUseWith caller.
            potion.deleted = true;
            return true;
        }

        UIManager.Show(WindowType.TopInfo, I2.Loc.ScriptLocalization.phrases.cant_drink);
        return false;
    }

    #endregion
}
