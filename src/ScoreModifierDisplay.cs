/*
 * Base for score modifier widgets: Set stores the modifier data, writes the notification text and
 * calls the virtual RefreshTooltipContent that subclasses fill in. Reset hides the content,
 * notification and tooltip so Appear can animate them in. Appear scales the content up, enables
 * the tooltip afterwards, and floats the notification upward while fading it in and out. Show
 * jumps straight to the final state without the notification.
 */
using DG.Tweening;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScoreModifierDisplay : MonoBehaviour
{
    protected const string ADD_FORMAT_KEY = "ScoreEvent_Format_AddPoints";
    protected const string MULTIPLY_FORMAT_KEY = "ScoreEvent_Format_MultiplyPoints";
    protected const string ADD_FORMAT_NOTIFICATION_KEY = "ScoreEvent_NotificationFormat_AddPoints";
    protected const string MULTIPLY_FORMAT_NOTIFICATION_KEY = "ScoreEvent_NotificationFormat_MultiplyPoints";

    [SerializeField] private BalanceData balanceData;
    [SerializeField] private Transform content;
    [SerializeField] private TMP_Text notificationLabel;
    [SerializeField] protected TooltipProviderComponent tooltipProvider;

    private Sequence sequence;
    /// <summary>
    /// NaN marks the label's rest position as not yet captured; Awake or Appear captures it.
    /// </summary>
    private float notificationStartY = float.NaN;

    public ScoreModifierData data { get; private set; }

    private void Awake()
    {
        notificationStartY = notificationLabel.transform.localPosition.y;
    }

    private void OnDestroy()
    {
        sequence?.Kill();
    }

    public void Set(ScoreModifierData data)
    {
        this.data = data;
        TextMeshProHelper.SetTextSafe(notificationLabel, GetLocalizedPointsString(true));
        RefreshTooltipContent();
    }

    public void Reset()
    {
        GameObjectUtil.SetScale(content.transform, 0f, 0f);
        notificationLabel.alpha = 0f;
        // The label is moved back only once a rest Y has been captured.
        if (!float.IsNaN(notificationStartY)) {
            GameObjectUtil.SetLocalPosition(notificationLabel.transform, y: notificationStartY);
        }
        if (tooltipProvider) {
            tooltipProvider.enabled = false;
        }
    }

    public void Show()
    {
        GameObjectUtil.SetScale(content.transform, 1f, 1f);
        notificationLabel.alpha = 0f;
        if (tooltipProvider) {
            tooltipProvider.enabled = true;
        }
    }

    public Tween Appear()
    {
        if (float.IsNaN(notificationStartY)) {
            notificationStartY = notificationLabel.transform.localPosition.y;
        }
        var timing = balanceData.GetAnimationTimingData();
        // Each call replaces the stored sequence, and OnDestroy kills only the latest one.
        sequence = DOTween.Sequence();
        sequence.Append(content.DOScale(1.0f, timing.gameOverScoreTweenDuration).SetEase(Ease.OutBack));
        // The callback is appended after the scale tween, so the tooltip turns on only once the
        // content reaches full size.
        sequence.AppendCallback(() => {
            if (tooltipProvider) {
                tooltipProvider.enabled = true;
            }
        });
        float yOffset = notificationStartY + timing.scoreDisplayNotificationYOffset;
        // Inserting at 0 runs the rise alongside the scale, and the joined fade brings the label
        // in over 0.1 s. The fade-out starts halfway through: with a 1 s duration, the label rises
        // from 0 to 1 s, is fully visible at 0.1 s and fades from 0.5 s to 1 s.
        sequence.Insert(0f, notificationLabel.transform.DOLocalMoveY(yOffset, timing.scoreDisplayNotificationDuration).SetEase(Ease.OutCubic));
        sequence.Join(notificationLabel.DOFade(1f, 0.1f));
        sequence.Insert(timing.scoreDisplayNotificationDuration / 2f, notificationLabel.DOFade(0f, timing.scoreDisplayNotificationDuration / 2f));
        return sequence;
    }

    protected string GetLocalizedPointsString(bool forNotification = false)
    {
        if (data == null) {
            return null;
        }
        // A zero or negative value returns null, which leaves no points text in the notification
        // or the tooltip.
        if (data.scoreValue <= 0f) {
            return null;
        }

        string formatKeyBase;
        switch (data.function) {
            case ScoreModifierData.Function.Add:
                formatKeyBase = forNotification ? ADD_FORMAT_NOTIFICATION_KEY : ADD_FORMAT_KEY;
                break;
            // Any function other than Add uses the multiply keys.
            default:
            case ScoreModifierData.Function.Multiply:
                formatKeyBase = forNotification ? MULTIPLY_FORMAT_NOTIFICATION_KEY : MULTIPLY_FORMAT_KEY;
                break;
        }
        // The value is truncated to an int for both the displayed text and the count, so 2.7 shows
        // as 2.
        return formatKeyBase.Localize(new LocalizedInteger(LocalizationUtil.FormatNumber((int) data.scoreValue), (int)data.scoreValue));
    }

    protected virtual void RefreshTooltipContent() { }
}
