/*
 * End-of-run score popup that counts up the level reached, gold and gems gathered, and flags a
 * newly unlocked waypoint. Awake sets placeholder dashes and disables the button. Start runs as a
 * coroutine: it fills in the character name, enables the button, then plays each counter in turn
 * through Animate, pausing duration seconds between steps. Closing reports OK and destroys the
 * panel, which also ends its running coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;

public class ScorePopupUI : UIPanel
{
    [SerializeField] private TextMeshProUGUI name;
    [SerializeField] private TextMeshProUGUI level;
    [SerializeField] private TextMeshProUGUI gold;
    [SerializeField] private TextMeshProUGUI tails;
    [SerializeField] private GameObject unlocked;
    [SerializeField] private UnityEngine.UI.Button closeButton;
    [SerializeField] private float duration = 0.75f;

    #region MonoBehaviour Callbacks

    private void Awake()
    {
        unlocked.SetActive(false);
        closeButton.interactable = false;
        level.text = "-";
        gold.text = "-";
        tails.text = "-";
    }

    private void OnEnable()
    {
        closeButton.onClick.AddListener(OnButtonClickListener);
    }

    private void OnDisable()
    {
        closeButton.onClick.RemoveListener(OnButtonClickListener);
    }

    private IEnumerator Start()
    {
        // Unpack data
        int level = (int)Data[0];
        int levelMax = DungeonState.ddata.resources.gathered_level;
        int levelUnlocked = DungeonState.ddata.resources.levelUnlocked;

        DungeonInventory inventory = Dungeon.active.Inventory;
        Character character = Dungeon.active.Character;
        if (inventory != null && character != null) {
            name.text = character.name;
            name.enabled = true;

            // The button is enabled before the animations start, so the player can close the popup
            // mid-count.
            closeButton.interactable = true;

            yield return new WaitForSeconds(duration);

            // Animate level display up to final value.
            yield return StartCoroutine(Animate(0, level, (int value) => {
                this.level.text = string.Format("{0:D}", value);
            }));

            yield return new WaitForSeconds(duration);

            if (levelMax > levelUnlocked)
            {
                // Check unlocked waypoints
                int[] levels = Constants.LEVELS;
                int i = 0;

                // i and j end at the index of the first LEVELS entry above levelMax and above
                // levelUnlocked, or at the array length if there is none. For an ascending array,
                // i > j means some entry lies above levelUnlocked but not above levelMax. For
                // example, with entries {5, 10, 15}, levelUnlocked 7 and levelMax 12, j = 1 and i
                // = 2, so the marker shows.
                for (; i < levels.Length; ++i)
                {
                    if (levels[i] > levelMax)
                    {
                        break;
                    }
                }

                int j = 0;
                
                for (; j < levels.Length; ++j)
                {
                    if (levels[j] > levelUnlocked)
                    {
                        break;
                    }
                }

                if (i > j)
                {
                    unlocked.SetActive(true);

                    yield return new WaitForSeconds(duration);
                }
            }

            // Animate gold display up to final value.
            yield return StartCoroutine(Animate(0, inventory.goldGathered, (int value) => {
                this.gold.text = string.Format("{0:D}", value);
            }));

            // Animate tails display up to final value.
            yield return StartCoroutine(Animate(0, inventory.gemsGathered, (int value) => {
                this.tails.text = string.Format("{0:D}", value);
            }));
        }
        else {
            Debug.LogError("Could not find inventory or character!");
        }
    }

    #endregion

    private IEnumerator Animate(int start, int end, Action<int> function)
    {
        // Interpolates from start to end over duration seconds and reports the rounded value every
        // frame. t is checked only after reporting, so the last call always receives exactly end.
        // Because elapsed grows after the yield, the first frame always shows start.
        float elapsed = 0.0f;
        int curValue = start;

        while (true)
        {
            float t = Mathf.Clamp01(elapsed / duration);
            float value = Mathf.Lerp(start, end, t);
            int intValue = Mathf.RoundToInt(value);

            function(intValue);

            // The sound plays only when the rounded number changes, at most once per frame. For
            // example, 0 to 3 over 0.75 s plings at 1, 2 and 3, while a large total skips several
            // numbers per frame with one sound.
            if(intValue != curValue){
                curValue = intValue;
                MasterAudio.PlaySound3DAtVector3(AudioParameters.Pling, Camera.main.transform.position);
            }

            if (t >= 1.0f)
            {
                break;
            }
            
            yield return null;

            elapsed += Time.deltaTime;
        }
    }

    #region Listeners
    
    private void OnButtonClickListener()
    {
        UIManager.Close(this, CloseActionArgs.OK);
    }

    #endregion

    #region WindowPanel
    
    public override void Close(CloseActionArgs args)
    {
        if (CloseCallback != null) {
            CloseCallback(args);
        }

        Destroy(gameObject);
    }
    
    #endregion
}
