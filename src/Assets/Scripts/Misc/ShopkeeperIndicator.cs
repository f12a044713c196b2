/*
 * Shows the welcome popup content whenever the InteractiveIndicator on the same GameObject is
 * used.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopkeeperIndicator : MonoBehaviour {
    private InteractiveIndicator indicator;
    [SerializeField]
    private GameObject welcomeContent;

    void Awake() {
        indicator = GetComponent<InteractiveIndicator>();
        if (indicator == null) {
            Debug.LogError("No InteractiveIndicator found!");
        }
    }

    /// <summary>
    /// Awake runs before OnEnable, so indicator is already set here; pairing this with OnDisable
    /// keeps the listener attached only while the component is enabled.
    /// </summary>
    void OnEnable() {
        indicator.OnUse += OnUseListener;
    }

    void OnDisable() {
        indicator.OnUse -= OnUseListener;
    } 

    bool OnUseListener(GameObject user) {
        UIManager.Show(WindowType.Popup, welcomeContent);
        return true;
    }
}
