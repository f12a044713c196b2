/*
 * Runs a level-select popup that reads its setup from the parent UIPanel's Data and returns the
 * chosen level index when the player presses start. Awake wraps each serialized button, text, tick
 * and info popup into a LevelButton, and OnEnable and OnDisable add and remove their click
 * listeners. Start reads the level numbers, the highest unlocked level and an optional upkeep
 * amount, then locks every level above the unlocked one. Clicking an unlocked button moves the
 * Selected tick and refreshes the suggested gear text. The selected index is static, so it is kept
 * between openings until ResetSelectedWaypoint clears it.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ElevatorPopupUI : MonoBehaviour
{
    /*
        Tick states
    */
    private enum Tick {
        /// <summary>
        /// SetTick writes the ordinal into MultiSpriteImage.SelectedSprite, so Locked=0, Open=1 and
        /// Selected=2 must match the tick's sprite order.
        /// </summary>
        Locked,
        Open,
        Selected
    };

    /*
        Gear list
    */
    private enum Gear
    {
        /// <summary>
        /// UpdateSuggestedGear casts the selected button index to this enum to build a
        /// "gear/&lt;name&gt;" key, so member order follows button order; index 3 gives
        /// "gear/stone".
        /// </summary>
        stick,      //  0
        cardboard,  //  1
        wood,       //  2
        stone,      //  3
        iron,       //  4
        heroic      //  5
    };

    [SerializeField]
    private List<Button> levelButtons;
    [SerializeField]
    private List<TextMeshProUGUI> levelTexts;
    [SerializeField]
    private List<MultiSpriteImage> ticks;
    [SerializeField]
    private List<InfoPopup> infos;

    [SerializeField]
    private Button startButton;
    [SerializeField]
    private TextMeshProUGUI tailLevels;
    [SerializeField]
    private TextMeshProUGUI suggested;
    [SerializeField]
    private TextMeshProUGUI suggestedGear;
    [SerializeField]
    private TextMeshProUGUI upkeepMessage;

    private UIPanel uiPanel;
    /// <summary>
    /// Built in Awake; an index with a null component is skipped, so this list can be shorter than
    /// the serialized lists and its positions then shift.
    /// </summary>
    private List<LevelButton> buttons;

    /// <summary>
    /// Static, so the index survives closing and reopening the popup; it is also the data passed
    /// back on start.
    /// </summary>
    private static int selected;
    private int levelUnlocked;

    /*
        LevelButton class
    */
    private class LevelButton
    {
        private Button button;
        private TextMeshProUGUI levelText;
        private MultiSpriteImage tick;
        private InfoPopup infoPopup;
        private int level;

        /// <summary>
        /// Raised with this wrapper so the popup can find its index in the buttons list.
        /// </summary>
        public Action<LevelButton> OnLevelButtonClick;

        /// <summary>
        /// Missing components are only logged; the methods that use button, levelText and tick
        /// check them for null.
        /// </summary>
        public LevelButton(Button button, TextMeshProUGUI levelText, MultiSpriteImage tick, InfoPopup infoPopup)
        {
            this.button = button;
            if (this.button == null)
            {
                Debug.LogError("No button given!");
            }

            this.levelText = levelText;
            if (this.levelText == null)
            {
                Debug.LogError("No level given!");
            }

            this.tick = tick;
            if (this.tick == null)
            {
                Debug.LogError("No tick given!");
            }

            this.infoPopup = infoPopup;
            if (this.infoPopup == null)
            {
                Debug.LogError("No info popup given!");
            }
        }

        public int Level {
            get { return this.level; }
        }

        private void OnButtonClickListener()
        {
            if (OnLevelButtonClick != null)
            {
                OnLevelButtonClick(this);
            }
        }

        public void SetLevel(int level)
        {
            this.level = level;
            if (this.levelText != null)
            {
                this.levelText.text = this.level.ToString("D");
            }
        }

        public void SetTick(Tick state)
        {
            if (this.tick != null)
            {
                this.tick.SelectedSprite = (int)state;
            }
        }

        public void RegisterListeners()
        {
            if (this.button != null)
            {
                this.button.onClick.AddListener(OnButtonClickListener);
            }
        }

        public void UnregisterListeners()
        {
            if (this.button != null)
            {
                this.button.onClick.RemoveListener(OnButtonClickListener);
            }
        }

        public void SetLocked(bool locked)
        {
            if (locked)
                SetTick(Tick.Locked);
            else
                SetTick(Tick.Open);

            // The info popup is active only on locked buttons.
            infoPopup.enabled = locked;
        }

    }

    /*
        Methods
    */
    private void Awake()
    {
        // A count mismatch stops here before buttons is created.
        if (levelButtons.Count != levelTexts.Count || levelButtons.Count != ticks.Count || levelTexts.Count != ticks.Count)
        {
            Debug.LogErrorFormat("LevelButton count differ from LevelText and from Tick {0} != {1} != {2}", levelButtons.Count, levelTexts.Count, ticks.Count);
            return;
        }

        buttons = new List<LevelButton>();
        for (int i = 0; i < levelButtons.Count; ++i)
        {
            Button button = levelButtons[i];
            if (button == null)
            {
                Debug.LogErrorFormat("Empty button given at index {0}!", i);
                continue;
            }

            TextMeshProUGUI levelText = levelTexts[i];
            if (levelText == null)
            {
                Debug.LogErrorFormat("Empty text given at index {0}!", i);
                continue;
            }

            MultiSpriteImage tick = ticks[i];
            if (tick == null)
            {
                Debug.LogErrorFormat("Empty tick given at index {0}!", i);
                continue;
            }

            InfoPopup infoPopup = infos[i];
            if (infoPopup == null)
            {
                Debug.LogErrorFormat("Empty infoPopup given at index {0}!", i);
                continue;
            }

            buttons.Add(new LevelButton(button, levelText, tick, infoPopup));
        }
    }

    /// <summary>
    /// Awake has already filled buttons; OnDisable removes the same handlers so re-enabling does
    /// not add them twice.
    /// </summary>
    private void OnEnable()
    {
        foreach (LevelButton btn in buttons)
        {
            btn.OnLevelButtonClick += OnLevelButtonClickListener;
            btn.RegisterListeners();
        }

        startButton.onClick.AddListener(OnStartButtonClickListener);
    }

    private void OnDisable()
    {
        foreach (LevelButton btn in buttons)
        {
            btn.OnLevelButtonClick -= OnLevelButtonClickListener;
            btn.UnregisterListeners();
        }

        startButton.onClick.RemoveListener(OnStartButtonClickListener);
    }

    private void Start()
    {
        uiPanel = transform.parent.GetComponent<UIPanel>();

        // Expected layout: Data[0] is int[] of level numbers, Data[1] the highest unlocked level,
        // and an optional Data[2] the int for the upkeep message.
        object[] data = uiPanel.Data;
        if (data.Length >= 2)
        {
            int[] levels = (int[])data[0];
            levelUnlocked = (int)data[1];

            string upkeepMessageFormat = ScriptLocalization.phrases.elevator_upkeep_dialog;
            if (data.Length > 2)
            {
                upkeepMessage.text = string.Format(upkeepMessageFormat, (int)data[2]);
            }

            int pastFloor = 0;

            // Keeps the last LEVELS entry not above levelUnlocked; with LEVELS {1,4,8,12} and
            // levelUnlocked 9 the loop stops at 12 and pastFloor is 8.
            for (int i = 0; i < Constants.LEVELS.Length; i++)
            {
                if (Constants.LEVELS[i] > levelUnlocked)
                {
                    break;
                }
                pastFloor = Constants.LEVELS[i];
            }

            // If no entry qualifies, pastFloor stays 0 and the label starts at 1 instead.
            if (pastFloor <= 0)
            {
                pastFloor = 1;
            }
            tailLevels.text = string.Format("{0:D}-{1:D}", pastFloor, 16);

            SetLevels(levels, levelUnlocked);
        }
        else
        {
            Debug.LogError("Wrong amount of data received!");
        }
    }

    private void OnLevelButtonClickListener(LevelButton levelButton)
    {
        int index = buttons.IndexOf(levelButton);
        // Ignores buttons not in the list, buttons above the unlocked level, and the one already
        // selected.
        if (index != -1 && buttons[index].Level <= levelUnlocked && index != selected)
        {
            // Resets the previous selection to Open before marking the new one.
            buttons[selected].SetTick(Tick.Open);
            buttons[index].SetTick(Tick.Selected);
            selected = index;

            UpdateSuggestedGear();
        }
    }

    private void OnStartButtonClickListener()
    {
        // Returns the selected button index, not its level number.
        UIManager.Close( uiPanel, new CloseActionArgs { action = CloseActionArgs.Action.OK, data = selected } );
    }

    private void SetLevels(int[] levels, int levelUnlocked)
    {
        if (levels.Length != buttons.Count)
        {
            Debug.LogError("Wrong number of levels and/or labels!");
        }

        for (int i = 0; i < buttons.Count; ++i)
        {
            buttons[i].SetLevel(levels[i]);
            // With levels {1,4,8} and levelUnlocked 4, only the third button is locked.
            buttons[i].SetLocked(levels[i] > levelUnlocked);
        }

        // Uses the static selection, which may come from an earlier opening.
        buttons[selected].SetTick(Tick.Selected);
        UpdateSuggestedGear();
    }

    private void UpdateSuggestedGear()
    {
        // Index 0 reads the localized stick term directly; other indices go through the enum name.
        if (selected <= 0)
        {
            suggestedGear.text = ScriptLocalization.gear.stick;
        }
        else
        {
            suggestedGear.text = ScriptLocalization.Get(string.Format("gear/{0}", ((Gear)selected).ToString()));
        }
    }

    public static void ResetSelectedWaypoint()
    {
        selected = 0;
    }
}
