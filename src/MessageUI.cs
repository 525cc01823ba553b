using DG.Tweening;
using LansaLix;
using TMPro;
using UnityEngine;

/// <summary>
/// Banner message over the battle (wave announcements, auto battle): it fades in, holds, fades
/// out and hides itself. A new message replaces the one showing and starts the timing over.
/// </summary>
public class MessageUI : MonoBehaviour
{
    [SerializeField]
    private TMP_Text label;

    [SerializeField]
    private CanvasGroup canvasGroup;

    [SerializeField]
    private float fadeInDuration = 0.25f;

    [SerializeField]
    private float holdDuration = 2f;

    [SerializeField]
    private float fadeOutDuration = 0.5f;

    private Sequence messageSequence;

    protected virtual void OnDestroy()
    {
        messageSequence?.Kill();
    }

    public void ShowMessage(string message)
    {
        messageSequence?.Kill();
        label.SetTextSafe(message);
        gameObject.SetActive(true);
        canvasGroup.alpha = 0f;

        messageSequence = DOTween.Sequence();
        messageSequence.Append(canvasGroup.DOFade(1f, fadeInDuration).SetEase(Ease.OutQuad));
        messageSequence.AppendInterval(holdDuration);
        messageSequence.Append(canvasGroup.DOFade(0f, fadeOutDuration).SetEase(Ease.InQuad));
        messageSequence.AppendCallback(() =>
        {
            messageSequence = null;
            gameObject.SetActive(false);
        });
    }
}
