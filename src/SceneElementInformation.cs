/*
 * Pairs a UI element with a hidden flag; the scenes' loading loops read the element from each
 * entry.
 */
using System;
using UnityEngine;

[Serializable]
public class SceneElementInformation
{
    public UIElement element;
    public bool hidden;

    public SceneElementInformation(UIElement _element, bool _hidden)
    {
        element = _element;
        hidden = _hidden;
    }
}
