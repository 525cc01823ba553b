/*
 * Sets a TextMeshPro label's font size to the large or default value for the scale mode. The max
 * size is set to the same value, so auto-sizing cannot exceed it.
 */
using TMPro;
using UnityEngine;

public class UIScaleFontSizeSwapper : UIScaleSwapper
{
    [SerializeField] private TMP_Text label;
    [SerializeField] private int defaultSize;
    [SerializeField] private int largeSize;

    public override void SetUIScaleMode(PreferencesManager.UIScaleMode uiScaleMode)
    {
        SetSize(uiScaleMode == PreferencesManager.UIScaleMode.Large ? largeSize : defaultSize);
    }

    private void SetSize(int size)
    {
        if (label != null)
        {
            label.fontSizeMax = size;
            label.fontSize = size;
        }
    }
}
