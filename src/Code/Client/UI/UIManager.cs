/*
 * Tracks panels in a static list, and each read through OpenPanels first drops entries whose
 * objects were destroyed, so panels destroyed elsewhere drop out without a Close call. The GUI
 * root is found by name or built from its prefab on first use; each shown panel is instantiated
 * under its layer, given data, content and close callback, registered, then initialized and shown.
 * Close acts only on registered panels, and the overload without a panel closes the newest one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Opens the panel prefab of a WindowType ("UI/<name>") under "GUI/UI Layer" and keeps track of the open panels.
public static class UIManager
{
    const string GuiName = "GUI";
    const string GuiPrefab = "UI/GUI";
    const string LayerName = "UI Layer";
    const string InfoBackgroundName = "InfoBackground";

    /// <summary>
    /// Prefab names that differ from the enum name; other types load UI/ plus the enum name, while
    /// Popup loads UI/PopupPanel.
    /// </summary>
    static readonly Dictionary<WindowType, string> prefabNames = new Dictionary<WindowType, string>
    {
        { WindowType.Popup, "PopupPanel" },
    };

    static readonly List<UIPanel> panels = new List<UIPanel>();
    static GameObject gui;

    public static RectTransform RectTrasform
    {
        get { return Layer as RectTransform; }
    }

    public static bool HasOpenPanels
    {
        get { return OpenPanels.Count > 0; }
    }

    public static bool ControlOverUI
    {
        get { return OpenPanels.Exists(p => p.layout == UILayout.Screen); }
    }

    static List<UIPanel> OpenPanels
    {
        get
        {
            panels.RemoveAll(p => p == null);
            return panels;
        }
    }

    static GameObject Gui
    {
        get
        {
            // A reference to a destroyed GUI compares equal to null, so once the GUI is gone it is
            // looked up or built again.
            if (gui == null)
            {
                gui = GameObject.Find("/" + GuiName);
            }
            if (gui == null)
            {
                gui = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(GuiPrefab));
                gui.name = GuiName;
                RectTransform layer = gui.transform.Find(LayerName) as RectTransform;
                if (layer != null)
                {
                    // The layer is sized to the screen only when the GUI is built here, not when
                    // an existing one is found.
                    layer.sizeDelta = new Vector2(Screen.width, Screen.height);
                }
            }
            return gui;
        }
    }

    static Transform Layer
    {
        get { return Gui.transform.Find(LayerName); }
    }

    public static UIPanel Show(WindowType type, params object[] args)
    {
        return Show(type, (GameObject)null, null, args);
    }

    public static UIPanel Show(WindowType type, Action<CloseActionArgs> onClose, params object[] args)
    {
        return Show(type, (GameObject)null, onClose, args);
    }

    public static UIPanel Show(WindowType type, GameObject content)
    {
        return Show(type, content, null, new object[0]);
    }

    public static UIPanel Show(WindowType type, GameObject content, Action<CloseActionArgs> onClose, params object[] args)
    {
        string name;
        if (!prefabNames.TryGetValue(type, out name))
        {
            name = type.ToString();
        }

        GameObject prefab = Resources.Load<GameObject>("UI/" + name);
        if (prefab == null)
        {
            Debug.LogError("No panel prefab for " + type);
            return null;
        }

        UIPanel panel = UnityEngine.Object.Instantiate(prefab, Layer, false).GetComponent<UIPanel>();
        if (panel == null)
        {
            Debug.LogError("No UIPanel in the prefab of " + type);
            return null;
        }

        panel.CloseCallback = onClose;
        panel.Data = args ?? new object[0];
        panel.SetContent(content != null ? new List<GameObject> { content } : null);
        // Registered before Init and Show, so the panel already counts as open while they run.
        panels.Add(panel);

        panel.Init();
        panel.Show();
        return panel;
    }

    public static void Close(UIPanel panel)
    {
        Close(panel, CloseActionArgs.Cancel);
    }

    public static void Close(UIPanel panel, CloseActionArgs args)
    {
        // Remove fails for a panel not in the list, so a second close or an unregistered panel
        // does nothing.
        if (panel == null || !panels.Remove(panel))
        {
            return;
        }

        panel.Close(args);
    }

    public static void Close(CloseActionArgs args)
    {
        List<UIPanel> open = OpenPanels;
        if (open.Count > 0)
        {
            Close(open[open.Count - 1], args);
        }
    }

    public static void CloseAll()
    {
        // Works on a copy, newest first, because Close removes panels from the shared list during
        // the loop.
        List<UIPanel> open = new List<UIPanel>(OpenPanels);
        for (int i = open.Count - 1; i >= 0; i--)
        {
            Close(open[i], CloseActionArgs.Cancel);
        }
    }

    public static void UpdateContent()
    {
        // Iterates a copy so a panel that opens or closes panels during UpdateContent cannot break
        // the loop.
        foreach (UIPanel panel in new List<UIPanel>(OpenPanels))
        {
            panel.UpdateContent();
        }
    }

    public static void ToggleInfoBackground(bool visible)
    {
        // Reading Gui may build the GUI first; a missing InfoBackground child is ignored.
        Transform background = Gui.transform.Find(InfoBackgroundName);
        if (background != null)
        {
            background.gameObject.SetActive(visible);
        }
    }
}
