/*
 * Debug key bindings: B opens the language screen, A steps through loading-screen hints, and C
 * cycles the localization language through the listed names.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;

public class TestScript : MonoBehaviour {

    public List<string> languages = new List<string> {
            "English",
            "Finnish",
            "Portuguese (Brazil)",
            "French",
            "German",
            "Spanish",
            "Russian",
            "Chinese (Simplified)",
            "Swedish",
            "Danish"
    };

    private int hint = 0;
    private int language = 0;

    void Update() {
        if (Input.GetKeyDown(KeyCode.B)) {
            UIManager.Show(WindowType.ScreenLanguage);
        }
        if (Input.GetKeyDown(KeyCode.A)) {
            // Wraps at 45, so the first press shows hint 1 and the 45th returns to 0.
            hint = (hint + 1) % 45;
            Debug.Log("hint: " + hint);
            UIManager.Show(WindowType.ScreenLoading, hint);
        }
        if (Input.GetKeyDown(KeyCode.C)) {
            // The counter only grows and is taken modulo the list size when used, so with 10 names
            // the first press selects Finnish and the tenth returns to English.
            ++language;
            LocalizationManager.CurrentLanguage = languages[language % languages.Count];
            Debug.Log(LocalizationManager.CurrentLanguage);
        }
    }

}
