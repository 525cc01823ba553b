/*
 * Shows a sequence of logos, revealing and hiding each one by animating the alpha of a black
 * overlay, then opens the intro video screen. A coroutine started in Initialize walks the list in
 * order. A skip input jumps straight to the transition. Cleanup kills any fade in progress and
 * stops the coroutine, so the sequence cannot trigger the transition a second time.
 */
using LansaLix;
using LansaLix.Loading;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Malee;
using UnityEngine;
using UnityEngine.UI;

public sealed class IntroLogosScreen : UIScreen
{
    [Serializable]
    private class LogoData
    {
        [Tooltip("Time to show black screen before fade in (seconds)")]
        public float delayBefore;
        
        [Tooltip("Time to fade in to logo (seconds)")]
        public float fadeInDuration;
        
        /// <summary>
        /// Used as the hold time between the fade-in and the fade-out.
        /// </summary>
        [Tooltip("Time to fade in to logo (seconds)")]
        public float displayDuration;
    
        [Tooltip("Time to fade logo out (seconds)")]
        public float fadeOutDuration;

        [Tooltip("The logo image")]
        public GameObject image;
    }

    [Serializable]
    private class LogoList : ReorderableArray<LogoData> { }

    [SerializeField]
    [Reorderable(null, "Logo", null)]
    [Tooltip("The logos")]
    private LogoList _logos = new LogoList();

    [SerializeField]
    [Tooltip("The black rect to fade in and out")]
    private Image _fader;

    /// <summary>
    /// Only ever advances, so the coroutine resumes from the logo it reached.
    /// </summary>
    private int _curLogoIndex = 0;

    /// <summary>
    /// Held while a fade runs so Cleanup can kill it mid-fade; null between fades.
    /// </summary>
    private Tweener _fadeTweener = null;

    protected override void Initialize()
    {
        base.Initialize();
        
        StartCoroutine(DisplayLogos());
    }

    public override ScreenName GetScreenName()
    {
        return ScreenName.IntroLogos;
    }

    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        switch (triggeredMappingID)
        {
            case InputManager.Controls.Clicked:
            case InputManager.Controls.Close:
            case InputManager.Controls.Submit:
            case InputManager.Controls.Cancel:
            case InputManager.Controls.Escape:
                GoToNextScreen();
                break;
            default: break;
        }

        return true;
    }

    IEnumerator DisplayLogos()
    {
        while(_curLogoIndex < _logos.Count)
        {
            LogoData curLogo = _logos[_curLogoIndex];

            // The delay runs even when the image is missing, so such an entry acts as a pause.
            // Example: delay 0.5, fade-in 1, display 2 and fade-out 1 take 4.5 seconds for that
            // logo.
            yield return new WaitForSeconds(curLogo.delayBefore);

            if(curLogo.image != null)
            {
                curLogo.image.SetActive(true);

                // Fading the overlay to alpha 0 uncovers the logo; the fade back to 1 covers it
                // again before it is deactivated.
                _fadeTweener = _fader.DOFade(0.0f, curLogo.fadeInDuration).SetEase(Ease.InCubic);
                yield return _fadeTweener.WaitForCompletion();
                _fadeTweener = null;

                yield return new WaitForSeconds(curLogo.displayDuration);

                _fadeTweener = _fader.DOFade(1.0f, curLogo.fadeOutDuration).SetEase(Ease.InCubic);
                yield return _fadeTweener.WaitForCompletion();
                _fadeTweener = null;

                curLogo.image.SetActive(false);
            }

            _curLogoIndex++;
        }

        GoToNextScreen();
    }

    void GoToNextScreen()
    {
        Cleanup();

        screenManager.ShowScreen(ScreenName.IntroFmv);
    }

    void Cleanup()
    {
        if(_fadeTweener != null)
        {
            _fadeTweener.Kill();
            _fadeTweener = null;
        }
        // Stops DisplayLogos when the skip happens mid-sequence, so it cannot reach its own
        // GoToNextScreen call.
        StopAllCoroutines();
    }

}
