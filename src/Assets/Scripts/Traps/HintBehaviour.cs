/*
 * Places a hint object in the world. Each time it is used, it shows a mini popup at the
 * interaction position with the localized hint title in capitals and one random hint text.
 */
using I2.Loc;
using UnityEngine;

[RequireComponent(typeof(InteractiveObject))]
public class HintBehaviour : MonoBehaviour
{
    InteractiveObject obj;

    private void Awake()
    {
        obj = GetComponent<InteractiveObject>();

        if (obj == null)
        {
            Debug.LogError("The object must have an InteractiveObject script attached!");
        }

        obj.AddToWorld(transform.position, true);
    }

    void OnEnable()
    {
        obj.OnUse += OnUseListener;
    }

    void OnDisable()
    {
        obj.OnUse -= OnUseListener;
    }

    bool OnUseListener(InteractiveObject obj, GameObject user)
    {
        // Unity's integer Random.Range excludes its upper bound, so the terms picked run from
        // hints/hint1 through hints/hint44.
        string term = string.Format("hints/hint{0}", UnityEngine.Random.Range(1, 45));
        string text = string.Format("{0}!\n{1}", ScriptLocalization.Get("terms/hint").ToUpper(), ScriptLocalization.Get(term));
        UIManager.Show(WindowType.PopupDialogMini, (Vector2)Interaction.Instance.Position, text);
        return true;
    }
}
