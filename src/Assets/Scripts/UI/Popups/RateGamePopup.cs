/*
 * Prompt asking the player to rate the game. Pressing rate creates gems through the active
 * dungeon, drops them near the player, opens the rating page through RateBox and closes with OK.
 * Pressing close closes with Cancel. Show records when the dialog appeared and saves that in
 * RateBox statistics.
 */
using System.Collections.Generic;
using PaperPlaneTools;
using UnityEngine;
using UnityEngine.UI;

public class RateGamePopup : UIPanel
{
    [SerializeField] private Button closeButton;
    [SerializeField] private Button rateButton;

    #region MonoBehaviour Callbacks

    private void Awake()
    {
        if (!closeButton) {
            Debug.LogError("No Close button assigned!");
        }

        if (!rateButton) {
            Debug.LogError("No Rate button assigned!");
        }
    }

    private void OnEnable()
    {
        closeButton.onClick.AddListener(OnCloseButtonClickListener);
        rateButton.onClick.AddListener(OnRateButtonClickListener);
    }

    private void OnDisable()
    {
        closeButton.onClick.RemoveListener(OnCloseButtonClickListener);
        rateButton.onClick.RemoveListener(OnRateButtonClickListener);
    }

    #endregion

    #region Listeners

    private void OnRateButtonClickListener()
    {
        List<GameObject> gems;
        Dungeon.active.CreateGems(1, out gems);
        foreach (var gem in gems)
        {
            // Each gem is moved to the player first and then thrown, so it lands near the player.
            gem.transform.position = Dungeon.active.PlayerPosition;

            // Throw the gems to the ground near the player
            InteractiveObject gemObject = gem.GetComponent<InteractiveObject>();
            Dungeon.active.ThrowToGround(gemObject);
        }

        RateBox.Instance.GoToRateUrl();

        UIManager.Close(this, CloseActionArgs.OK);
    }

    private void OnCloseButtonClickListener()
    {
        UIManager.Close(this, CloseActionArgs.Cancel);
    }

    #endregion

    #region UIPanel

    public override void Show()
    {
        // Only stamps and saves the shown time; unlike PopupUI it does not activate the object
        // itself.
        RateBox.Instance.Statistics.DialogShownAt = RateBox.Instance.Time();
        RateBox.Instance.SaveStatistics();
    }

    public override void Close(CloseActionArgs args)
    {
        // Only destroys the panel; no CloseCallback is invoked.
        Destroy(gameObject);
    }

    #endregion
}
