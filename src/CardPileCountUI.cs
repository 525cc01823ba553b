/*
 * Displays a card pile's count. Set clamps the count at zero and acts only when it changes. A rise
 * plays a DOTween sequence that writes the new number, then scales the label to 1.2 and back, each
 * step lasting the reward-receive duration. A fall kills any running sequence and writes the
 * number at once. The optional content stays visible only while the count is above zero.
 */
using LansaLix;
using TMPro;
using UnityEngine;
using DG.Tweening;

public sealed class CardPileCountUI : MonoBehaviour, IGameUISubComponent
{
    [SerializeField] private TMP_Text label;
    [SerializeField] private GameObject contentToHideWhenEmpty;
    [SerializeField] private Transform _cardAnimationAnchor;
    public Transform centerAnchor { get { return label.transform; } }
    public Transform cardAnimationAnchor  { get { return _cardAnimationAnchor; } }

    private GameUISelectableButton button;
    public GameUISelectableButton Button
    {
        // Looked up on first access and cached.
        get => button ?? (button = GetComponent<GameUISelectableButton>());
    }
    private int currentCount;
    private Sequence changeSequence;
    public void Set(int count)
    {
        count = Mathf.Max(count, 0);
        // currentCount starts at zero, so a first Set(0) returns without touching the label or the
        // hidden content.
        if (count != currentCount)
        {
            if (currentCount < count)
            {
                DoChangeAnimation(count);
            } else
            {
                if (changeSequence != null)
                {
                    changeSequence.Kill();
                }
                TextMeshProHelper.SetTextSafe(label, count.ToString());
            }
            
            currentCount = count;
            if (contentToHideWhenEmpty != null) 
            { 
                contentToHideWhenEmpty.SetActive( count > 0 );              
            }
        }
    }
    private void DoChangeAnimation(int newCount)
    {
        if (changeSequence != null)
        {
            changeSequence.Kill();
        }
        changeSequence = DOTween.Sequence();
        changeSequence.AppendCallback(() => {
            TextMeshProHelper.SetTextSafe(label, newCount.ToString());
        });
        changeSequence.Append(label.transform.DOScale(1.2f, FloatingRewardReceiver.RECEIVE_REWARD_ANIMATION_DURATION).SetEase(Ease.InOutQuad));
        changeSequence.Append(label.transform.DOScale(1f, FloatingRewardReceiver.RECEIVE_REWARD_ANIMATION_DURATION).SetEase(Ease.InOutQuad));

    }
}
