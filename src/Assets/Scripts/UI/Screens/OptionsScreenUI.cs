/*
 * Options screen that ties two sliders to the stored music and effects levels, shows each as a
 * whole percentage, and opens the credits, language and reset dialogs through UIManager. Start
 * copies the saved levels into the sliders and labels. After that, every slider change is written
 * back through AudioLevels and its label is updated. Reset asks for confirmation, and only on OK
 * clears stored login keys and reloads the first scene.
 */
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class OptionsScreenUI : UIPanel
{
    public Button creditsButton;
    public Button resetButton;
    public Button languageButton;
    public Button closeButton;

    public Slider musicSlider;
    public Slider soundFXSlider;

    public TextMeshProUGUI musicValue;
    public TextMeshProUGUI soundFXValue;

    public TextMeshProUGUI versionLabel;

    #region MonoBehaviour Callbacks
    void Awake()
    {
        if (creditsButton == null) {
            Debug.LogError("Credits button not assigned!");
        }

        if(resetButton == null) {
            Debug.LogError("Reset button not assigned!");
        }

        if (closeButton == null) {
            Debug.LogError("Exit button not assigned!");
        }

        if (musicSlider == null) {
            Debug.LogError("Music slider not assigned!");
        }

        if (soundFXSlider == null) {
            Debug.LogError("SoundFX slider not assigned!");
        }

        if (musicValue == null) {
            Debug.LogError("Music value label not assigned!");
        }

        if (soundFXValue == null) {
            Debug.LogError("SoundFX value label not assigned!");
        }

        if (versionLabel == null)
        {
            Debug.LogError("No version label assigned!");
        }
    }

    void Start()
    {
        // Update music controller
        float musicLevel = AudioLevels.GetMusicLevel();
        // OnEnable has already attached the listeners, so if this assignment changes the slider it
        // raises onValueChanged, and MusicValueChanged writes the same level back.
        musicSlider.value = musicLevel;
        // The percentage is floored, so a level of 0.756 shows as 75%.
        musicValue.text = string.Format("{0}%", Mathf.FloorToInt(musicLevel * 100));

        // Update sound fx controller
        float fxLevel = AudioLevels.GetFxLevel();
        soundFXSlider.value = AudioLevels.GetFxLevel();
        soundFXValue.text = string.Format("{0}%", Mathf.FloorToInt(fxLevel * 100));

        // Update version label
        versionLabel.text = "1.1.0";
    }

    private void OnEnable()
    {
        creditsButton.onClick.AddListener(ShowCreditsScreen);
        resetButton.onClick.AddListener(ResetGame);
        languageButton.onClick.AddListener(ChangeLanguage);
        closeButton.onClick.AddListener(ExitButtonClickListener);
        musicSlider.onValueChanged.AddListener(MusicValueChanged);
        soundFXSlider.onValueChanged.AddListener(SoundFXValueChanged);
    }

    private void OnDisable()
    {
        creditsButton.onClick.RemoveListener(ShowCreditsScreen);
        resetButton.onClick.RemoveListener(ResetGame);
        languageButton.onClick.RemoveListener(ChangeLanguage);
        closeButton.onClick.RemoveListener(ExitButtonClickListener);
        musicSlider.onValueChanged.RemoveListener(MusicValueChanged);
        soundFXSlider.onValueChanged.RemoveListener(SoundFXValueChanged);
    }
    #endregion

    #region Values

    private void MusicValueChanged(float value)
    {
        AudioLevels.SetMusicLevel(value);
        musicValue.text = string.Format("{0}%", Mathf.FloorToInt(value * 100));
    }

    private void SoundFXValueChanged(float value)
    {
        AudioLevels.SetFxLevel(value);
        soundFXValue.text = string.Format("{0}%", Mathf.FloorToInt(value * 100));
    }

    #endregion

    private void ChangeLanguage()
    {
        UIManager.Show(WindowType.ScreenLanguage);
    }

    private void ShowCreditsScreen()
    {
        UIManager.Show(WindowType.ScreenCredits);
    }

    private void ResetGame()
    {
        // Any result other than OK leaves stored data and the scene untouched.
        UIManager.Show(WindowType.PopupDialog, (CloseActionArgs args) => {
            if (args.action == CloseActionArgs.Action.OK)
            {
                // Delete all login player prefs
                PlayerPrefs.DeleteKey(Crypto.GenerateSHA256("salainen_facebook!"));
                PlayerPrefs.DeleteKey(Crypto.GenerateSHA256("salainen_kayttajanimi!"));
                PlayerPrefs.DeleteKey(Crypto.GenerateSHA256("salainen_salaussana!"));
                // Save writes the deletions out before the scene reload.
                PlayerPrefs.Save();

                // Reset selected waypoint
                ElevatorPopupUI.ResetSelectedWaypoint();
                
                // Reload scene
                SceneManager.LoadScene(0);
            }
        }, I2.Loc.ScriptLocalization.phrases.reset_game_warning, I2.Loc.ScriptLocalization.terms.yes);
    }

    #region UIPanel

    private void ExitButtonClickListener()
    {
        // Closes with OK, and Close then hands that result to CloseCallback before the panel is
        // destroyed.
        UIManager.Close(this, CloseActionArgs.OK);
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
