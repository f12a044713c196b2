/*
 * Generic popup that instantiates a content prefab as its own child and closes through UIManager
 * with Cancel when its close button is pressed. SetContent swaps the serialized prefab for the
 * first object it is given, Init spawns it, Show activates the panel, and Close reports the result
 * to CloseCallback before destroying the panel. Open and close sounds play only when a MasterAudio
 * instance and a main camera both exist.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class PopupUI : UIPanel
{
    [SerializeField] protected GameObject content;                      // The content to instantiate once the panel opens
    [SerializeField] protected Button closeButton;                      // Close button; only exist without content scripts

    #region MonoBehaviour Callbacks

    private void Awake()
    {
        if(closeButton == null) {
            Debug.LogError("No close button assigned!");
        }
    }

    private void OnEnable()
    {
        closeButton.onClick.AddListener(CloseButtonClickListener);
    }

    private void OnDisable()
    {
        closeButton.onClick.RemoveListener(CloseButtonClickListener);
    }

    #endregion

    private void CloseButtonClickListener()
    {
        UIManager.Close(this, CloseActionArgs.Cancel);
    }

    #region UIPanel

    public override void Init()
    {
        // Spawns whatever content holds at call time, so SetContent must run first for its choice
        // to take effect.
        Instantiate(content, transform);
    }

    public override void SetContent(IList<GameObject> contents)
    {
        // Primary content is picked
        if (contents != null)
        {
            // A null list keeps the serialized prefab, while an empty list makes content null,
            // which the check below logs.
            content = contents.FirstOrDefault();
        }

        if (content == null)
        {
            Debug.LogError("Could not set content!");
        }
    }

    public override void Show()
    {
        gameObject.SetActive(true);

        // Play popup open sound
        if(MasterAudio.SafeInstance != null && Camera.main != null)
            MasterAudio.PlaySound3DAtVector3(AudioParameters.PopupOpen, Camera.main.transform.position);
    }

    public override void Close(CloseActionArgs args)
    {
        if (CloseCallback != null)
        {
            CloseCallback(args);
        }

        // Play popup close sound
        if(MasterAudio.SafeInstance != null && Camera.main != null)
            MasterAudio.PlaySound3DAtVector3(AudioParameters.PopupClose, Camera.main.transform.position);

        Destroy(gameObject);
    }
    #endregion
}
