/*
 * Shows a credits panel whose single close button asks UIManager to close it with a Cancel result.
 * The listener is attached in OnEnable and removed in OnDisable, so it is live only while the
 * panel is active.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public class CreditsScreenUI : UIPanel
{
    [SerializeField] private Button closeButton;

    #region MonoBehaviour Callbacks

    private void Awake()
    {
        if (!closeButton) {
            Debug.LogError("No closeButton assigned!");
        }
    }

    private void OnEnable()
    {
        closeButton.onClick.AddListener(OnCloseButtonClickListener);
    }

    private void OnDisable()
    {
        closeButton.onClick.RemoveListener(OnCloseButtonClickListener);
    }

    #endregion

    private void OnCloseButtonClickListener()
    {
        UIManager.Close(this, CloseActionArgs.Cancel);
    }

    #region UIPanel

    public override void Close(CloseActionArgs args)
    {
        // The callback runs before Destroy, so the caller gets the result while this panel still
        // exists.
        if (CloseCallback != null) {
            CloseCallback(args);
        }

        Destroy(gameObject);
    }

    #endregion
}
