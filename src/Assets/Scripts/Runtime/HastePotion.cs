/*
 * Lets a haste potion be used on a target. A character that passes the state check gets a
 * HasteModifier with the configured duration and amount, and the potion is marked deleted; any
 * other target shows the can't-drink message and the potion is kept.
 */
using I2.Loc;
using UnityEngine;

public class HastePotion : MonoBehaviour
{
    private InteractiveObject obj;

    [SerializeField]
    private float duration = 10f;
    [SerializeField]
    private float amount = 2.5f;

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

    bool OnUseWithListener(InteractiveObject interactiveObject, GameObject user, Target target)
    {
        var ch = target.asCharacter();

        // Succeeds only when the target is a character for which IsAny(State.All) is false.
        if (ch != null && !ch.IsAny(Character.State.All))
        {
            HasteModifier haster = new HasteModifier(duration, amount);
            ch.ApplyModifier(haster);

            obj.deleted = true;
            return true;
        }

        UIManager.Show(WindowType.TopInfo, ScriptLocalization.phrases.cant_drink);
        return false;
    }
}
