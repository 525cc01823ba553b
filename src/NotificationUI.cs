/*
 * Shows a text notification at full opacity for a configured time, then fades it out. Show
 * restarts any notification already running. A coroutine tracks the phases through finishedShowing
 * and calls the virtual Release hook when the notification ends, or when it is cancelled before
 * its fade phase.
 */
using System.Collections;
using LansaLix;
using TMPro;
using UnityEngine;
using DG.Tweening;

public class NotificationUI : MonoBehaviour
{
    /// <summary>
    /// {0} is the text and {1} is an RGB hex string. Pure red, for example, gives
    /// "&lt;color=#FF0000&gt;text&lt;/color&gt;".
    /// </summary>
    private const string COLOR_FORMAT = "<color=#{1}>{0}</color>";

    [SerializeField] protected TMP_Text label;
    [SerializeField] protected CanvasGroup canvasGroup;
    [SerializeField] protected Color highlightColor;
    public bool finishedShowing { get; private set; }

    private Coroutine showCoroutine;

    void OnDestroy()
    {
        CleanUpCoroutine();
    }

    void OnDisable()
    {
        // Disabling during the display phase cancels the notification so Release still runs. Once
        // fading has begun, finishedShowing is already true.
        if (!finishedShowing && showCoroutine != null)
        {
            CancelNotification();
        }
    }

    private void CleanUpCoroutine()
    {
        if (showCoroutine != null)
        {
            StopCoroutine(showCoroutine);
        }

        canvasGroup.DOKill();
    }

    private void CancelNotification()
    {
        // Marking it finished and clearing the handle keeps OnDisable and Show from cancelling it
        // a second time.
        finishedShowing = true;
        showCoroutine = null;
        canvasGroup.alpha = 0f;
        Release();
    }

    public void Show(string content, BalanceData.AnimationTimingData timing)
    {
        label.SetTextSafe(content);
        Show(timing);
    }

    public void Show(BalanceData.AnimationTimingData timing)
    {
        gameObject.SetActive(true);
        // The running coroutine and any fade are stopped first. If one was still running, it is
        // then cancelled so Release fires before the new notification starts.
        CleanUpCoroutine();
        if (showCoroutine != null)
        {
            CancelNotification();
        }
        showCoroutine = StartCoroutine(NotificationCoroutine(timing));
    }

    public string ColorText(string text)
    {
        // Only RGB is used, so the highlight colour's alpha is dropped.
        return string.Format(COLOR_FORMAT, text, ColorUtility.ToHtmlStringRGB(highlightColor));
    }

    protected IEnumerator NotificationCoroutine(BalanceData.AnimationTimingData timing)
    {
        CleanUpCoroutine();
        finishedShowing = false;
        canvasGroup.alpha = 1f;
        yield return CoreUtil.WaitForSecondsOrBreak(timing.presenceNotificationShowTime);
        // From here on the notification counts as shown, even while it is still fading out.
        finishedShowing = true;
        yield return canvasGroup
            .DOFade(0f, timing.presenceNotificationTweenDuration)
            .SetEase(Ease.InQuad)
            .WaitForCompletion();
        showCoroutine = null;
        Release();
    }

    /// <summary>
    /// Subclasses override this hook. It runs after the fade finishes, or on cancellation.
    /// </summary>
    protected virtual void Release() {}
}
