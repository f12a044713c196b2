/*
 * Info screen that turns on UIManager's info background when shown and turns it off again on close
 * before destroying itself. Its single button closes it with Cancel, and no CloseCallback is
 * invoked.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class InfoScreenUI : UIPanel
{
    [SerializeField] private Button button;             // button to close the screen

    #region MonoBehaviour Callbacks

    void Awake()
    {
        if (!button) {
            Debug.LogError("No button attached!");
        }
    }

    private void OnEnable()
    {
        button.onClick.AddListener(OnButtonClickListener);
    }

    private void OnDisable()
    {
        button.onClick.RemoveListener(OnButtonClickListener);
    }

    #endregion

    private void OnButtonClickListener()
    {
        UIManager.Close(this, CloseActionArgs.Cancel);
    }

    #region UIPanel

    public override void Show()
    {
        UIManager.ToggleInfoBackground(true);
    }

    public override void Close(CloseActionArgs args)
    {
        // The background is turned off before Destroy so it goes away together with the panel.
        UIManager.ToggleInfoBackground(false);
        Destroy(gameObject);
    }
    #endregion
}
