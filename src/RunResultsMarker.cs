/*
 * Shows a marker listing usernames, hiding itself when there are no names and no additional count.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RunResultsMarker : MonoBehaviour
{
    [SerializeField] private LayoutGroup labelContainer;

    public void Clear()
    {
        gameObject.SetActive(false);
    }

    public void SetNames(List<string> usernames, int additionalCount)
    {
        if (usernames.IsNullOrEmpty() && additionalCount <= 0)
        {
            Clear();
            return;
        }

        gameObject.SetActive(true);

        if (additionalCount > 0)
        {
            //add an element in usernames to trigger the count label
            if (usernames == null)
            {
                usernames = new List<string>();
            }
            // The extra count becomes one more label: the bare number when no names are given, or
            // the localized additional-count text after names. For example, 3 names plus 5 gives
            // four labels. The label is appended to the caller's own list.
            var additionalCountText = LocalizationUtil.FormatNumber(additionalCount);
            if (usernames.Count > 0)
            {
                additionalCountText = string.Format("ScreenMap_BattleList_AdditionalCount".Localize(), additionalCountText);
            }
            usernames.Add(additionalCountText);
        }
        
        labelContainer.PopulateViewList<string, SettableLabel>(usernames);
    }
}
