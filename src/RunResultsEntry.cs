/*
 * Shows a named run-result entry with a row of icons whose number follows the entry's count,
 * capped at maxIcons.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class RunResultsEntry : MonoBehaviour, IDataView<RunResultsEntry.Data>
{
    public class Data
    {
        public string name;
        public int count;
    }

    /// <summary>
    /// A special count that keeps the entry visible even though it is not positive. Min then gives
    /// -99, so the first loop adds no icons and every icon is hidden.
    /// </summary>
    public const int AdditionalCountIndicator = -99;

    [SerializeField] private TMP_Text label;
    [SerializeField] private List<GameObject> icons;
    [SerializeField] private int maxIcons;

    public void Set(RunResultsEntry.Data data, int index)
    {
        // Hides the entry when it has no name, or when its count is zero or negative and not the
        // special indicator.
        if (string.IsNullOrEmpty(data.name) || (data.count <= 0 && data.count != AdditionalCountIndicator))
        {
            Clear();
            return;
        }
        
        gameObject.SetActive(true);

        if (label)
        {
            label.SetTextSafe(data.name);
        }

        if (icons.Count > 0)
        {
            int iconCount = Mathf.Min(data.count, maxIcons);
            int i = 0;
            for (; i < iconCount; i++)
            {
                if (icons.Count > i)
                {
                    icons[i].SetActive(true);
                }
                else
                {
                    // When the count exceeds the icon list, clones of the first icon are added
                    // under the same parent; for example, count 5 with 3 icons and maxIcons 10
                    // adds two clones.
                    icons.Add(Instantiate(icons[0], icons[0].transform.parent));
                }
            }

            for (; i < icons.Count; i++)
            {
                icons[i].SetActive(false);
            }
        }
    }

    public void Clear()
    {
        gameObject.SetActive(false);
    }
}
