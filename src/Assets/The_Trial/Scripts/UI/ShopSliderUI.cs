/*
 * Sliding shop window with tabs, each pairing a content object that implements ShopContent with a
 * button. Awake builds one Tab per content/button pair, activates the first, and sends every tab
 * button click to a handler that activates the clicked tab and deactivates the rest. Init passes
 * the panel's Data to every tab's content, and each activation change asks that content to rebuild
 * itself. Show and Close slide the panel in and out on unscaled time. Close tells the parent
 * through CloseCallback first and destroys the object once it has slid out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopSliderUI : UIPanel
{
    /// <summary>
    /// Wraps one content/button pair, switches the button sprite and content visibility together,
    /// and relays its button clicks through OnTabButtonClick.
    /// </summary>
    private class Tab
    {
        // If values are changed here, make sure Sprite Outliner component is checked!
        private enum TabImage
        {
            Active,
            Deactive
        }

        private GameObject content;
        private Button button;
        private MultiSpriteImage buttonImage;
        private ShopContent shopContent;

        public Action<Tab> OnTabButtonClick;

        public Tab(GameObject content, GameObject button)
        {
            this.content = content;
            // Missing parts are logged, but construction goes on.
            if (!this.content)
            {
                Debug.LogError("No content given!");
            }

            this.button = button.GetComponent<Button>();
            if (!this.button)
            {
                Debug.LogError("No button given!");
            }
            this.button.onClick.AddListener(OnButtonClickListener);

            buttonImage = button.GetComponent<MultiSpriteImage>();
            if (!buttonImage)
            {
                Debug.LogError("No MultiSpriteImage found in button!");
            }

            // The content must carry a ShopContent component, which receives the data and the
            // rebuild requests.
            shopContent = content.GetComponent<ShopContent>();
            if (shopContent == null)
            {
                Debug.LogError("No ShopContent found!");
            }
        }

        private void OnButtonClickListener()
        {
            if (OnTabButtonClick != null)
            {
                OnTabButtonClick(this);
            }
        }

        /// <summary>
        /// Rebuilds the content whether it is being activated or deactivated, so every tab switch
        /// refreshes all tabs.
        /// </summary>
        public void SetActive(bool active)
        {
            buttonImage.SelectedSprite = (active ? (int)TabImage.Active : (int)TabImage.Deactive);
            content.SetActive(active);
            shopContent.UpdateContent();
        }

        public void SetData(params object[] data)
        {
            shopContent.SetData(data);
        }

        public void UnregisterListeners()
        {
            button.onClick.RemoveListener(OnButtonClickListener);
        }
    }

    [SerializeField] private List<GameObject> contents;
    [SerializeField] private List<GameObject> buttons;

    private List<Tab> tabs;
    private bool closing = false;
    [SerializeField] private float slideDuration = 0.25f;
    [SerializeField] private Vector2 slideFrom = Vector2.zero;
    [SerializeField] private Vector2 slideTo = Vector2.zero;

    private void Awake()
    {
        tabs = new List<Tab>();
        // When the counts differ, no tabs are built and the panel has no working tabs.
        if (contents.Count != buttons.Count)
        {
            Debug.LogErrorFormat("Content and Button count differ ({0} != {1})", contents.Count, buttons.Count);
            return;
        }

        for (int i = 0; i < contents.Count; ++i)
        {
            GameObject content = contents[i];
            // Null pairs are skipped. Only index 0 starts active, so a null first entry leaves
            // every tab inactive.
            if (content == null)
            {
                Debug.LogErrorFormat("Empty content at index {0}!", i);
                continue;
            }

            GameObject button = buttons[i];
            if (button == null)
            {
                Debug.LogErrorFormat("Empty button at index {0}", i);
                continue;
            }

            var tab = new Tab(content, button);
            tab.SetActive(i <= 0);
            tab.OnTabButtonClick += OnTabButtonClickListener;
            tabs.Add(tab);
        }
    }

    private void OnDestroy()
    {
        foreach (var tab in tabs)
        {
            tab.UnregisterListeners();
        }
    }

    public override void Init()
    {
        foreach (var tab in tabs)
        {
            // Every tab receives the same Data array.
            tab.SetData(Data);
        }
    }

    /// <summary>
    /// After a click exactly the clicked tab is active.
    /// </summary>
    private void OnTabButtonClickListener(Tab active)
    {
        foreach (var tab in tabs)
        {
            tab.SetActive(tab == active);
        }
    }

    public override void Show()
    {
        StartCoroutine(Slide(slideFrom, slideTo));
    }

    public override void Close(CloseActionArgs args)
    {
        // A repeated Close returns at once, so the callback fires once and Destroy is scheduled
        // once.
        if (closing) return;
        closing = true;

        // Inform parent about close event
        if (CloseCallback != null) CloseCallback(args);

        StartCoroutine(Slide(slideTo, slideFrom, () => Destroy(gameObject)));
    }

    /// <summary>
    /// Same slide as the panel's other animations: snap to from, interpolate on unscaled time, end
    /// exactly at to, then run the callback.
    /// </summary>
    private IEnumerator Slide(Vector2 from, Vector2 to, System.Action callback = null)
    {
        var rt = GetComponent<RectTransform>();
        rt.anchoredPosition = from;
        float elapsed = 0.0f;

        while (true)
        {
            var t = Mathf.Clamp01(elapsed / slideDuration);
            if (t >= 1.0f) break;
            rt.anchoredPosition = Vector2.Lerp(from, to, t);
            yield return null;
            elapsed += Time.unscaledDeltaTime;
        }

        rt.anchoredPosition = to;
        if (callback != null) callback();
    }
}
