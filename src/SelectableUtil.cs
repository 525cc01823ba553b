/*
 * Builds explicit keyboard and gamepad navigation links between Unity UI Selectables.
 * SetExplicitRowNavigation walks a list, skips inactive or non-interactable entries, gives each
 * one the same up and down targets through SetExplicitVerticalNavigation, then chains neighbours
 * left and right through SetNavigation.
 */
using System.Collections.Generic;
using LansaLix;
using UnityEngine.UI;

public static class SelectableUtil
{
    public static void SetExplicitVerticalNavigation(Selectable selectable, Selectable onUp = null,
        Selectable onDown = null)
    {
        (selectable as IGameUISelectableCommon)?.ClearCachedNavigation();

        // This replaces the whole navigation struct, so any left and right links are reset to
        // null.
        selectable.navigation = new Navigation
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = onUp,
            selectOnDown = onDown
        };
    }

    public static void SetExplicitRowNavigation(List<Selectable> selectables,
        Selectable onUp = null, Selectable onDown = null)
    {
        Selectable prevSelectable = null;

        foreach (var selectable in selectables)
        {
            // Skipped entries are bypassed, so links join the nearest usable neighbours: with A, a
            // hidden B and C, A's right target becomes C.
            if (!selectable.gameObject.activeInHierarchy || !selectable.interactable) continue;

            SetExplicitVerticalNavigation(selectable, onUp, onDown);

            if (prevSelectable != null)
            {
                // The vertical reset runs on each entry before these links are added, so it does
                // not wipe them.
                SetNavigation(prevSelectable, onRight: selectable);
                SetNavigation(selectable, onLeft: prevSelectable);
            }

            prevSelectable = selectable;
        }
    }

    /// <summary>
    /// Only non-null arguments overwrite a direction; null keeps the existing link, so this method
    /// cannot clear one.
    /// </summary>
    public static void SetNavigation(this Selectable selectable, Selectable onUp = null,
        Selectable onDown = null, Selectable onLeft = null, Selectable onRight = null)
    {
        // Navigation is a struct, so it is copied, edited and assigned back for the change to take
        // effect.
        var nav = selectable.navigation;
        
        if (onUp)
            nav.selectOnUp = onUp;
        if (onDown)
            nav.selectOnDown = onDown;
        if (onLeft)
            nav.selectOnLeft = onLeft;
        if (onRight)
            nav.selectOnRight = onRight;

        selectable.navigation = nav;
    }
}
