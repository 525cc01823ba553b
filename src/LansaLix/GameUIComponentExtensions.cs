/*
 * Decides whether a UI element may take selection: it needs a live component and an active game
 * object, and when it is a Selectable it must also be interactable with a navigation mode other
 * than None.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LansaLix
{
    public static class GameUIComponentExtensions
    {
        public static bool CanBeSelected(this IGameUIComponent gameUI)
        {
            if (gameUI?.component == null)
            {
                return false;
            }

            if (!gameUI.component.gameObject.activeInHierarchy)
            {
                return false;
            }

            if (gameUI is Selectable selectable)
            {
                if (!selectable.IsInteractable() || selectable.navigation.mode == Navigation.Mode.None)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
