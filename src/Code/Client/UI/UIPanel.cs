/*
 * Unity component base with empty virtual hooks for setup, showing, closing and content, which
 * subclasses override.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UIPanel : MonoBehaviour
{

    public UILayout layout;

    /// <summary>
    /// Untyped values; readers must cast each element.
    /// </summary>
    public object[] Data { get; set; }
    public Action<CloseActionArgs> CloseCallback { get; set; }

    public virtual void Init()
    {
    }

    public virtual void Show()
    {
    }

    public virtual void Close(CloseActionArgs args)
    {
    }

    public virtual void SetContent(IList<GameObject> contents)
    {

    }

    public virtual void UpdateContent()
    {

    }

}
