/*
 * Shows a message panel that slides in, waits, then asks UIManager to close it. Show starts the
 * slide-in and a timer together; after duration real-time seconds the timer requests a close. The
 * Close override slides the panel back and destroys it once that slide ends.
 */
using System.Linq;
using System.Collections;
using UnityEngine;
using TMPro;

public class InfoTopUI : UIPanel
{
    [SerializeField] TextMeshProUGUI text;
    [SerializeField] float duration = 5.0f;
    [SerializeField] float slideDuration = 0.25f;
    [SerializeField] Vector2 slideFrom = Vector2.zero;
    [SerializeField] Vector2 slideTo = Vector2.zero;

    void Awake()
    {
        if (!text)
        {
            Debug.LogError("No text component attached!");
        }
    }

    public override void Init()
    {
        string message = Data[0] as string;

        if (!string.IsNullOrEmpty(message))
        {
            // Only the first character is upper-cased, so "hello" becomes "Hello" and "a" becomes
            // "A", because Substring(1) then returns an empty string.
            text.text = message.First().ToString().ToUpper() + message.Substring(1);
        }
    }

    public override void Show()
    {
        StartCoroutine(Slide(slideFrom, slideTo));
        StartCoroutine(Close());
    }

    public override void Close(CloseActionArgs args)
    {
        StartCoroutine(Slide(slideTo, slideFrom, () =>
        {            
            Destroy(gameObject);
        }));
    }

    private IEnumerator Close()
    {
        // Real-time seconds keep the countdown running while Time.timeScale is zero.
        yield return new WaitForSecondsRealtime(duration);
        UIManager.Close(this, CloseActionArgs.Cancel);
    }

    private IEnumerator Slide(Vector2 from, Vector2 to, System.Action callback = null)
    {
        var rt = GetComponent<RectTransform>();
        rt.anchoredPosition = from;

        float elapsed = 0;

        while (true)
        {
            // With slideDuration 0.25 and 0.125 s elapsed, t is 0.5 and the panel sits halfway.
            float t = Mathf.Clamp01(elapsed / slideDuration);

            if (t >= 1.0f)
            {
                break;
            }

            rt.anchoredPosition = Vector2.Lerp(from, to, t);
            yield return null;
            elapsed += Time.unscaledDeltaTime;
        }

        // The loop breaks before lerping at t = 1, so this snaps to the exact end point before the
        // callback runs.
        rt.anchoredPosition = to;

        if (callback != null)
        {
            callback();
        }
    }
}
