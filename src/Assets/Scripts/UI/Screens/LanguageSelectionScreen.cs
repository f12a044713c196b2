using UnityEngine;
using UnityEngine.UI;

public class LanguageSelectionScreen : UIPanel
{
    public Button confirmButton;        // button to close the screen

    #region MonoBehaviour Callbacks

    void Awake()
    {
        if (!confirmButton) {
            Debug.LogError("No confirm button assigned!");
        }
    }

    void OnEnable()
    {
        confirmButton.onClick.AddListener(OnConfirmButtonClickListener);
    }

    void OnDisable()
    {
        confirmButton.onClick.RemoveListener(OnConfirmButtonClickListener);
    }

    #endregion

    private void OnConfirmButtonClickListener()
    {
        UIManager.Close(this, CloseActionArgs.OK);
    }

    #region UIPanel
    
    public override void Close(CloseActionArgs args)
    {
        if (CloseCallback != null) {
            CloseCallback(args);
        }

        Destroy(gameObject);
    }
    #endregion
}
