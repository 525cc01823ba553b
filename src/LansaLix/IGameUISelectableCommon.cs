/*
 * Shared contract for selectable UI items: their Selectable, owning UI component, highlight state
 * and cached navigation.
 */
using UnityEngine;

using UnityEngine.UI;

namespace LansaLix
{
    public interface IGameUISelectableCommon
    {
        Selectable GetSelectable();
        IGameUIComponent GetGameUIComponent();

        bool IsCurrentlyHighlighted();

        Navigation GetCachedNavigation();
        Navigation ClearCachedNavigation();
    }
}
