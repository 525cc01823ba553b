/*
 * Displays a fill meter with a text label, as "value / total", a rounded percent, or free text.
 * Each Show method formats text through SetText, which picks the count or message label, then
 * passes a fraction to SetMeter. SetMeter clamps it to 0–1, optionally raises small non-zero
 * values to a minimum, and either sets a filled image's fillAmount or resizes the image width
 * against a cached full width.
 */
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MeterUI : MonoBehaviour
{
    [SerializeField]
    private Image meterFill;

    [SerializeField]
    private TMP_Text countLabel;

    [SerializeField]
    private TMP_Text messageLabel;

    /// <summary>
    /// NaN or 0 means "not known yet"; SetMeter then measures it once from the image's current
    /// width.
    /// </summary>
    [SerializeField]
    private float fullFillWidth = float.NaN;

    [SerializeField]
    private float minFillPercent;

    [SerializeField]
    private float minFillWidth;

    public void ShowValueOutOfTotal(int value, int total)
    {
        SetText(string.Format("TextFormat_Divide".Localize(), value.FormatNumber(), total.FormatNumber()));
        
        // Example: 3 of 4 gives 0.75; a total of 0 gives an empty meter instead of dividing by
        // zero.
        float percent = total == 0 ? 0 : (float)value / (float)total;
        SetMeter(percent);
    }

    public void ShowPercent(float percent)
    {
        // Example: 0.456 shows "46%"; the meter itself is clamped separately in SetMeter.
        float roundedPercent = Mathf.Round(Mathf.Clamp01(percent) * 100f);
        SetText($"{roundedPercent}%");

        SetMeter(percent);
    }

    public void ShowContent(float percent, string alternateText)
    {
        SetText(alternateText, false);

        SetMeter(percent);
    }

    private void SetText(string text, bool useCountLabel = true)
    {
        countLabel.OrNull()?.gameObject.SetActive(useCountLabel);
        messageLabel.OrNull()?.gameObject.SetActive(!useCountLabel);
        // Falls back to the count label when no message label exists, even for message text.
        if (countLabel != null && (useCountLabel || messageLabel == null))
        {
            TextMeshProHelper.SetTextSafe(countLabel, text, true);
        }
        else if (messageLabel)
        {
            TextMeshProHelper.SetTextSafe(messageLabel, text, true);
        }
    }

    private void SetMeter(float percent)
    {
        if (meterFill)
        {
            percent = Mathf.Clamp01(percent);

            // Non-zero values are remapped into minFillPercent..1 so they stay visible. Example:
            // minimum 0.1 and 0.5 give 0.55; 0 stays empty.
            if (minFillPercent > 0 && percent > 0)
            {
                percent = Mathf.Lerp(minFillPercent, 1f, percent);
            }

            if (meterFill.type == Image.Type.Filled)
            {
                meterFill.fillAmount = percent;
            }
            else
            {
                if (float.IsNaN(fullFillWidth) || fullFillWidth == 0)
                {
                    // Captured once because resizing the image changes its width, after which the
                    // current width would no longer be the full width.
                    fullFillWidth = meterFill.rectTransform.rect.width;
                }

                float filledWidth = fullFillWidth * percent;

                // Example: full width 200, fraction 0.05 gives 10, raised to a minFillWidth of 20;
                // an empty meter stays at 0.
                if (minFillWidth > 0 && percent > 0) 
                {
                    filledWidth = Mathf.Max(minFillWidth, filledWidth);
                }

                meterFill.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, filledWidth);
            }
        }
    }
}
