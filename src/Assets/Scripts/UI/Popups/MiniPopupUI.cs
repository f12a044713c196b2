/*
 * Shows a small text popup at the Vector2 position in Data[0], pushes it back inside
 * UIManager.RectTrasform's rect, and sets its text from the string in Data[1]; Close calls
 * CloseCallback before destroying the popup's GameObject.
 */
using TMPro;
using UnityEngine;

public class MiniPopupUI : UIPanel
{
    [SerializeField] private TextMeshProUGUI contentText;

    #region MonoBehaviour Callbacks
    private void Awake()
    {
        if (!contentText) {
            Debug.LogError("No contentText found!");
        }
    }
    #endregion

    #region UI Panel
    public override void Init()
    {
        RectTransform rect = GetComponent<RectTransform>();
        if (!rect) {
            return;
        }
            
        Vector2 position = (Vector2)Data[0];             // Anchor position to set to rect
        rect.anchoredPosition = position;

        Vector3 pos = rect.localPosition;                                               // Localposition to rect
        // The limits subtract the popup's rect corners from the container's corners: a container
        // min of -960 and a popup min of -100 allow x down to -860, so the popup's edge stays
        // inside.
        Vector3 min = UIManager.RectTrasform.rect.min - rect.rect.min;                  // Minimum limits
        Vector3 max = UIManager.RectTrasform.rect.max - rect.rect.max;                  // Maximum limits

        pos.x = Mathf.Clamp(rect.localPosition.x, min.x, max.x);
        pos.y = Mathf.Clamp(rect.localPosition.y, min.y, max.y);
        rect.localPosition = pos;

        contentText.text = Data[1] as string;
    }

    public override void Close(CloseActionArgs args)
    {
        if(CloseCallback != null) {
            CloseCallback(args);
        }

        Destroy(gameObject);
    }
    #endregion
}
