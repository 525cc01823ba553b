/*
 * Counts a timer down each frame. The remaining fraction is shown as an Image fill and the whole
 * seconds, rounded up, as text. SetNextTime restarts the countdown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TimerUI : MonoBehaviour
{
    [SerializeField] private Image progress;
    [SerializeField] private TMP_Text time;

    /// <summary>
    /// Starts at 1 so the fill division has a nonzero denominator before SetNextTime is first
    /// called.
    /// </summary>
    private float startTimeRemaining = 1f;
    private float timeRemaining;

    public void SetNextTime(float setTimeRemaining)
    {
        startTimeRemaining = setTimeRemaining;
        timeRemaining = setTimeRemaining;
    }

    void Update()
    {
        timeRemaining -= Time.deltaTime;
        // Clamped at zero so the fill and the text stop at empty instead of going negative.
        timeRemaining = Mathf.Max(0f, timeRemaining);

        progress.fillAmount = timeRemaining / startTimeRemaining;

        if (time != null)
        {
            // Rounded up, so 2.1 seconds left shows "3" and the text reads "0" only once the time
            // reaches zero.
            TextMeshProHelper.SetTextSafe(time, Math.Ceiling(timeRemaining).ToString());
        }
    }
}
