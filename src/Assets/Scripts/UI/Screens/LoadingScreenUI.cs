/*
 * Shows a localized hint on the loading screen. The hint number is kept in a static field, so it
 * carries over from one loading screen to the next.
 */
using UnityEngine;
using System;
using I2.Loc;
using DarkTonic.MasterAudio;
using TMPro;

public class LoadingScreenUI : UIPanel
{
    [SerializeField] private TextMeshProUGUI contentText;

    private static int hintKey = -1;

    #region MonoBehaviour Callbacks

    void Awake()
    {
        if (contentText == null) {
            Debug.LogError("Label not assigned!");
        }
    }

    #endregion

    #region UIPanel

    public override void Show()
    {
        if (hintKey <= -1)
        {
            // The first Show picks a hint from 1 to 44, since the upper bound is exclusive; later
            // Shows take an int from Data[0] or repeat the previous hint.
            hintKey = UnityEngine.Random.Range(1, 45);
        }
        else
        {
            hintKey = (Data != null && Data[0] is int && Data[0] != null) ? (int)Data[0] : hintKey;
        }

        contentText.text = string.Format("{0}!\n{1}", I2.Loc.ScriptLocalization.Get("terms/hint").ToUpper(), I2.Loc.ScriptLocalization.Get(string.Format("hints/hint{0}", hintKey)));
    }

    public override void Close(CloseActionArgs args)
    {
        if (CloseCallback != null)
        {
            CloseCallback(args);
        }

        Destroy(gameObject);
    }
    #endregion
}
