/*
 * Renders a mastery frame preview by passing the frame type to every MasterySpriteSelector beneath
 * it, and can add a DOTween scale-in to a caller's sequence.
 */
using DG.Tweening;
using UnityEngine;

public class CardFramePreviewUI : MonoBehaviour
{
    public void Set(MasteryFrameType frameType, bool hideIfNone = true)
    {
        if(hideIfNone && frameType == MasteryFrameType.None)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
        var frames = GetComponentsInChildren<MasterySpriteSelector>();
        foreach(var frame in frames)
        {
            frame.SetMastery(CardType.Monster, false, frameType);
        }
    }

    public void JoinTweenInToSequence(Sequence sequence, float duration)
    {
        // The scale starts at zero so that the joined OutBack tween grows it to full size with a
        // slight overshoot.
        transform.SetScale(0f, 0f);
        var tween = transform.DOScale(1f, duration).SetEase(Ease.OutBack);
        sequence.Join(tween);
    }
}
