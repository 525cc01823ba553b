/*
 * Shows one marker per step, highlights the current one, and hides itself when there is at most
 * one step.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProgressDisplay : MonoBehaviour
{
    public void Set(int current, int total)
    {
        if (total <= 1)
        {
            Clear();
            return;
        }

        gameObject.SetActive(true);
        List<bool> marks = new List<bool>(total);
        for (int i = 0; i < total; i++)
        {
            // Example: current 2 of 4 gives false, false, true, false.
            marks.Add(i == current);
        }
        transform.PopulateViewList<bool, SpriteSwapper>(marks);
    }

    public void Clear()
    {
        gameObject.SetActive(false);
    }
}
