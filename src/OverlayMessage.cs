/*
 * Shows a full-screen message with an optional logo and a single button. Show fades the background
 * in and, when animateIn is set, builds a sequence that fades the logo, the text and the button in
 * one after another. Pressing the button runs the callback, then Close. Close fires either the
 * close or the base-screen-change callback and drops the data. OnDestroy kills the tweens so none
 * keep running against destroyed objects.
 */
using DG.Tweening;
using LansaLix;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OverlayMessage : MonoBehaviour
{
    /// <summary>
    /// Open simply means the object is active.
    /// </summary>
    public bool IsOpen => gameObject.activeSelf;

    #region Types
    public class Data
    {
        public string content;

        public bool showLogo;
        public bool animateIn;

        public Action callback;

        public Action callbackClose;
        public Action callbackBaseScreenChanged;
    }
    #endregion Types

    #region Inspector
    [SerializeField] FaderUI overlay;
    [SerializeField] Image logo;

    [Space]
    [SerializeField] TMP_Text contentLabel;

    [Space]
    [SerializeField] LansaLix.GameUISelectableButton button;
    [SerializeField] CanvasGroup buttonCanvasGroup;

    [Space]
    [SerializeField] float tweenDuration;
    [SerializeField] float tweenSpacing;
    #endregion Inspector

    Data data;
    /// <summary>
    /// Kept so OnDestroy can kill the sequence.
    /// </summary>
    Sequence fadeInSequence;

    #region IDataView

    private void OnDestroy()
    {
        fadeInSequence?.Kill();
        logo.DOKill();
        contentLabel.DOKill();
        buttonCanvasGroup.DOKill();
    }

    #endregion IDataView

    public void Close(bool isBaseScreenChange = false)
    {
        this.gameObject.SetActive(false);

        if (isBaseScreenChange)
        {
            data?.callbackBaseScreenChanged?.Invoke();
        }
        else
        {
            data?.callbackClose?.Invoke();
        }

        this.data = null;
    }

    public void Show(Data data)
    {
        this.gameObject.SetActive(true);
        this.data = data;
        TextMeshProHelper.SetTextSafe(contentLabel, data.content);
        logo.gameObject.SetActive(data.showLogo);

        Tween backgroundTween = overlay.FadeOn(true);
        // Without animateIn, only the background fades in.
        if (data.animateIn)
        {
            fadeInSequence = DOTween.Sequence();
            fadeInSequence.Append(backgroundTween);

            // Example: with spacing 0.2 and duration 0.5 and a logo shown, the background starts
            // at 0, the logo at 0.2, the text at 0.4 and the button at 0.6. Without the logo, the
            // text starts at 0.2.
            float time = tweenSpacing;
            if (data.showLogo)
            {
                // Each alpha is zeroed before its tween is inserted, so the element stays hidden
                // until its slot in the sequence.
                logo.color = logo.color.SetAlpha(0);
                fadeInSequence.Insert(time, logo.DOFade(1, tweenDuration));
                time += tweenSpacing;
            }

            contentLabel.color = contentLabel.color.SetAlpha(0);
            fadeInSequence.Insert(time, contentLabel.DOFade(1, tweenDuration));
            time += tweenSpacing;

            buttonCanvasGroup.alpha = 0;
            fadeInSequence.Insert(time, buttonCanvasGroup.DOFade(1, tweenDuration));
        }
    }

    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        if (triggeredMappingID == InputManager.Controls.Clicked || triggeredMappingID == InputManager.Controls.Submit)
        {
            // Only a click or submit on this button counts, and the callback runs before Close.
            // Any other input returns false.
            if (triggeredUI != null && triggeredUI.IsGameUIComponent(button))
            {
                data?.callback?.Invoke();
                Close();
                return true;
            }
        }
        return false;
    }

    public IGameUIComponent GetDefaultGameUISelectable() => button;
}
