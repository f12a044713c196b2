/*
 * Lets the player pick a language. Each language button sets the current I2 language to that
 * button's GameObject name. The confirm button closes the screen with OK, which passes the result
 * to CloseCallback before the panel is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class LanguageSelectionScreen : UIPanel
{
    public Button confirmButton;        // button to close the screen
    public Button[] languageButtons;    // one button a language, named as the language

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
        foreach (Button button in languageButtons) {
            // The button's GameObject name is passed directly as the language name, so each button
            // must be named to match a language.
            button.onClick.AddListener(() => LocalizationManager.CurrentLanguage = button.name);
        }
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
