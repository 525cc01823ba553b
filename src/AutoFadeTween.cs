/*
 * Loops an Image's alpha between from and to with DOTween, starting the loop in Start and on every
 * enable and killing it on disable and destroy.
 */
using LansaLix;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public sealed class AutoFadeTween : MonoBehaviour
{
    [SerializeField] float from = 1f;
    [SerializeField] float to = 0f;

    [SerializeField] Image target;
    [SerializeField] float duration;
    [SerializeField] Ease ease;

    public void StartTween()
    {
        // Kills any running tween first, so repeated calls from Start and OnEnable never stack
        // several loops on the image.
        target.DOKill();
        target.color = target.color.SetAlpha(from);
        // A loop count of -1 repeats forever, and Yoyo plays each odd cycle back from to to from.
        target
            .DOFade(to, duration)
            .SetEase(ease)
            .SetLoops(-1, LoopType.Yoyo);
    }

    public void StopTween()
    {
        target.DOKill();
    }

    private void Start()
    {
        StartTween();
    }
    private void OnEnable()
    {
        StartTween();
    }
    private void OnDisable()
    {
        StopTween();
    }
    private void OnDestroy()
    {
        StopTween();
    }
}
