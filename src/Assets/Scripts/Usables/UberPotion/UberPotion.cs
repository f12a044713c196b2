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

    private InteractiveObject obj;

    #endregion

    #region Unity

    private void Awake()
    {
        obj = GetComponent<InteractiveObject>();
        if (obj == null)
        {
            Debug.LogError("No InteractiveObject found!");
        }
    }

    private void OnEnable()
    {
        if (obj != null)
        {
            obj.OnUseWith += OnUseWithListener;
        }
    }

    private void OnDisable()
    {
        if (obj != null)
        {
            obj.OnUseWith -= OnUseWithListener;    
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

            obj.deleted = true;
            return true;
        }

        UIManager.Show(WindowType.TopInfo, I2.Loc.ScriptLocalization.phrases.cant_drink);
        return false;
    }

    #endregion
}
