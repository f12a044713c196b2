/*
 * At start, clears the dungeon camera's target and fills the welcome label. The label's authored
 * text is used as a format string, so {0} in it becomes the active dungeon character's name.
 */
using TMPro;
using UnityEngine;

public class WelcomeHeroUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI name;      // Hero name from Dungeon data

    #region MonoBehaviour Callbacks

    private void Awake()
    {
        if(name == null) {
            Debug.LogError("No name assigned!");
        }
    }

    private void Start()
    {
        // Find hero name
        Character character = Dungeon.active.Character;
        if(character == null) {
            Debug.LogError("No hero character found!");
            // Without a character, the label keeps its raw format text.
            return;
        }
        
        CameraMovementDungeon cameraMovement = Camera.main.GetComponent<CameraMovementDungeon>();
        if(cameraMovement != null) {
            cameraMovement.SetTarget(null, false);
        }

        // Update UI label
        string format = name.text;
        name.text = string.Format(format, character.name);
    }

    #endregion
}
