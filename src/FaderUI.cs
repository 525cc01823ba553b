/*
 * Moves an Image's alpha between zero and maxAlpha. Set jumps instantly, while FadeOn and FadeOff
 * kill any running tween on the image, optionally snap to the starting alpha, and return a tween
 * lasting duration seconds that callers can hook into. OnDestroy kills the image's tweens.
 */
using DG.Tweening;
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

public sealed class FaderUI : MonoBehaviour
{
    [SerializeField]
    private Image fader;

    [SerializeField]
    private float duration = 2f;

    [SerializeField]
    private float maxAlpha = 1f;

    public float FadeDuration => duration;

    private void OnDestroy()
    {
        fader.DOKill();
    }

    public void Set(bool on)
    {
        fader.color = ColorUtil.SetAlpha(fader.color, on ? maxAlpha : 0f);
    }

    public Tweener FadeOn(bool setInitialAlpha = true)
    {
        fader.DOKill();

        if (setInitialAlpha)
        {
            fader.color = ColorUtil.SetAlpha(fader.color, 0f);
        }

        return fader.DOColor(ColorUtil.SetAlpha(fader.color, maxAlpha), duration);
    }

    public Tweener FadeOff(bool setInitialAlpha = true)
    {
        fader.DOKill();

        if (setInitialAlpha)
        {
            fader.color = ColorUtil.SetAlpha(fader.color, maxAlpha);
        }

        return fader.DOColor(ColorUtil.SetAlpha(fader.color, 0f), duration);
    }
}
