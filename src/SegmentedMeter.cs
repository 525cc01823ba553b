/*
 * Draws a meter with one segment per level, coloring the reached levels and leaving the rest
 * clear, with optional number labels. It also offers helpers that move other transforms to a
 * level's segment height. Initialize stores the maximum, builds the segments through
 * SetCurrentLevel and then the labels. GetPosition and the positioning methods read the segment
 * list, so they need segments to have been built first. Subclasses can override GetSegmentColors.
 */
using System.Collections.Generic;
using LansaLix.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SegmentedMeter : MonoBehaviour
{
    [SerializeField] private int labelIncrement = 1;
    [SerializeField] private LayoutGroup segmentLayout;
    [SerializeField] private Transform labelRoot;
    [SerializeField] private bool fillFromBottom;

    [SerializeField] private List<Color> manuallySetSegmentColors = new List<Color>();
    [SerializeField] protected Color initialSegmentColor;
    [SerializeField] protected Color finalSegmentColor;

    protected int currentLevel;
    protected int maxLevel;

    private List<SettableImage> segments;

    #region Set Up

    public void Initialize(int currentLevel, int maxLevel)
    {
        this.maxLevel = maxLevel;
        // maxLevel must be stored before this call because GetSegmentColors loops up to it.
        SetCurrentLevel(currentLevel);
        
        // With an increment of 0 or below, the loop in SetUpLabels would never advance, so labels
        // are skipped.
        if (labelRoot && labelIncrement > 0)
        {
            SetUpLabels(maxLevel);
        }
    }

    public void SetCurrentLevel(int currentLevel)
    {
        this.currentLevel = currentLevel;

        SetUpSegments();
    }

    private void SetUpSegments()
    {
        var segmentColors = GetSegmentColors();
        // With fillFromBottom the colors are reversed for display and the collected segments are
        // reversed back at the end. That way segments[i] still matches level i+1.
        if (fillFromBottom) { segmentColors.Reverse(); }
        segmentLayout.PopulateViewList<Color, SettableImage>(segmentColors);
        // The layout is rebuilt at once so segment positions are current when GetPosition reads
        // them right after.
        LayoutRebuilder.ForceRebuildLayoutImmediate(segmentLayout.GetComponent<RectTransform>());
        segments = new List<SettableImage>(segmentLayout.GetComponentsInChildren<SettableImage>(false));
        if (fillFromBottom) { segments.Reverse(); }
    }

    protected virtual List<Color> GetSegmentColors()
    {
        var segmentColors = new List<Color>();
        bool useManualColors = false;
        // Manual colors are used only when their count equals maxLevel. Otherwise a warning is
        // logged and the gradient is used.
        if (manuallySetSegmentColors.Count > 0)
        {
            if (manuallySetSegmentColors.Count != maxLevel)
            {
                Log.Warning(LogGroups.UI, $"Mismatch in manual segment colors: {manuallySetSegmentColors.Count} != {maxLevel}");
            }
            else
            {
                useManualColors = true;
            }
        }

        for (int i = 0; i < this.maxLevel; i++)
        {
            // Levels are 1-based: index i is colored when i < currentLevel. For example,
            // currentLevel 3 of maxLevel 5 colors indices 0 to 2 and leaves 3 and 4 clear.
            if (i > currentLevel - 1)
            {
                segmentColors.Add(Color.clear);
            }
            else
            {
                Color color = Color.white;
                if (useManualColors)
                {
                    color = manuallySetSegmentColors[i];
                }
                else
                {
                    // t is index/maxLevel, so the last segment stops short of finalSegmentColor.
                    // For example, maxLevel 4 uses t = 0, 0.25, 0.5 and 0.75.
                    color = Color.Lerp(initialSegmentColor, finalSegmentColor, (float) i / this.maxLevel);
                }

                segmentColors.Add(color);
            }
        }
        return segmentColors;
    }

    private void SetUpLabels(int maxLevel)
    {
        List<int> labelIndices = new List<int>();
        // Labels start at labelIncrement and stay below maxLevel, so the maximum itself gets none.
        // For example, increment 2 and maxLevel 7 give labels 2, 4 and 6.
        int labelIndex = labelIncrement;
        while (labelIndex < maxLevel)
        {
            labelIndices.Add(labelIndex);
            labelIndex += labelIncrement;
        }

        // The first delegate enables a label, writes its level and moves it to that level's
        // segment; the second disables the text.
        labelRoot.GenericPopulateViewList<int, TMP_Text>(labelIndices, (label, index, _) =>
        {
            label.enabled = true;
            label.SetTextSafe(LocalizationUtil.FormatNumber(index));
            PositionAtLevel(label.transform, index);
        },
        label =>
        {
            label.enabled = false;
        });
    }
    #endregion

    #region Public API

    public void PositionIndicators(List<AvatarProgressIndicator> indicators)
    {
        foreach (AvatarProgressIndicator indicator in indicators)
        {
            PositionIndicator(indicator);
        }
    }

    public void PositionIndicator(AvatarProgressIndicator indicator)
    {
        // An indicator without data gets level -1, which has no segment, so it is hidden.
        PositionAtLevel(indicator.transform, indicator.data?.level ?? -1);
    }

    public void PositionAtLevel(Transform transform, int level)
    {
        // Only y is changed, so the transform keeps its own x and z.
        if(GetPosition(level) is Vector3 position)
        {
            transform.SetPosition(y: position.y);
        }
        else
        {
            transform.gameObject.SetActive(false);
        }
    }

    public Vector3? GetPosition(int level)
    {
        // Level 1 maps to index 0. A level whose index is not in the segment list, such as 0 or a
        // negative level, gives null.
        int index = level - 1;

        if(!segments.HasIndex(index))
        {
            return null;
        }

        return segments[index].transform.position;
    }

    #endregion
}
