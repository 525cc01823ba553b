/*
 * Drives a merchant's speech bubble, character animations and sound cues on the shop screen.
 * Initialize must run first: it stores the merchant data, timing values and save manager that the
 * other methods read, and it can swap the Spine skeleton asset. Greetings, thanks for purchases
 * and player clicks all reach ShowChatter, which tweens the bubble in, schedules its fade and
 * restarts an idle countdown. Update then alternates between a fidget animation and a new chatter
 * line each time that countdown runs out. The component is registered as a dependency provider
 * while it exists.
 */
using System.Collections.Generic;
using DG.Tweening;
using LansaLix;
using Spine.Unity;
using TMPro;
using UnityEngine;
using static MerchantCharacterData;

public sealed class MerchantCharacterUI : MonoBehaviour, IProvider, IGameUISubComponent
{
    [SerializeField] private CanvasGroup speechBubble;
    [SerializeField] private TMP_Text speechBubbleLabel;
    [SerializeField] private Component skeletonAnimation;
    
    private IAnimationStateComponent characterAnimation;
    
    public Signal onBotheredSignal = new Signal();

    private const float GREETING_DELAY = 0.5f;
    private const float BUBBLE_IN_DURATION = 0.25f;
    private const float BUBBLE_OUT_DURATION = 0.05f;
    private List<MerchantChatter> unusedThanks = new List<MerchantChatter>();
    private List<MerchantChatter> unusedChatter = new List<MerchantChatter>();
    private MerchantCharacterData data;
    /// <summary>
    /// Seconds until the next idle action. Update counts down only while this is positive, so at
    /// zero the merchant stays idle until ShowChatter or a fidget sets it again.
    /// </summary>
    private float idleCountdown;
    private float sfxTimeout;
    /// <summary>
    /// Flips after every idle action, so idle behaviour alternates fidget, chatter, fidget, and so
    /// on.
    /// </summary>
    private bool fidgetNext;
    private const int CLICKS_UNTIL_BOTHERED = 30;
    /// <summary>
    /// Counts Submit presses and stops at CLICKS_UNTIL_BOTHERED. Initialize resets it.
    /// </summary>
    private int numClicks;
    private SaveManager saveManager;
    private BalanceData.AnimationTimingData timingData;
    
    public bool CanGiveBotherAchievement => data?.canGiveBotherAchievement ?? false;

    public void Start()
    {
        DepInjector.AddProvider(this);
    }

    private void OnDestroy()
    {
        DepInjector.RemoveProvider(this);
        speechBubble.OrNull()?.transform.DOKill();
        speechBubble.OrNull()?.DOKill();
    }

    private void Update()
    {
        // A fidget re-arms the countdown itself for one show-plus-idle period, while a chatter
        // line re-arms it through ShowChatter. If no line is shown, because the pool is empty, the
        // line lacks a translation or ShowChatter returns early, the countdown stays at or below
        // zero and idle behaviour stops.
        if (idleCountdown > 0)
        {
            idleCountdown -= Time.deltaTime;
            if (idleCountdown <= 0)
            {
                if (fidgetNext)
                {
                    PlayAnimation(MerchantAnimation.Fidget, MerchantChatterSFX.NONE);
                    idleCountdown = timingData.merchantChatterShowTime + timingData.merchantChatterIdleTime;
                }
                else
                {
                    ShowUnusedLine(unusedChatter, data?.chatter);
                }

                fidgetNext = !fidgetNext;
            }
        }
    }

    /// <summary>
    /// sfxTimeout is decremented only here. While nothing calls this each frame, a positive timeout
    /// set by PlaySFX keeps blocking further sounds.
    /// </summary>
    public void UpdateSFXTimer()
    {
        if (sfxTimeout > 0)
        {
            sfxTimeout -= Time.deltaTime;
        }
    }

    public void Initialize(MerchantCharacterData data, BalanceData.AnimationTimingData timingData, SaveManager saveManager)
    {
        this.data = data;
        this.saveManager = saveManager;
        // Animations play only if the serialized component implements IAnimationStateComponent;
        // otherwise characterAnimation is null and PlayAnimation returns at once. A
        // SkeletonGraphic also receives the merchant's skeleton asset and is rebuilt from it.
        characterAnimation = skeletonAnimation as IAnimationStateComponent;
        if (skeletonAnimation is SkeletonGraphic skeletonGraphic)
        {
            if (data?.characterAnimationAsset != null)
            {
                skeletonGraphic.skeletonDataAsset = data.characterAnimationAsset;
                skeletonGraphic.Clear();
                skeletonGraphic.Initialize(true);
            }
        }

        this.timingData = timingData;
        
        numClicks = 0;
        speechBubble.alpha = 0;
    }
    
    public void ShowGreeting()
    {
        var chatter = data?.greetings?.RandomElement(RngId.Chatter);

        if (chatter != null
            && LocalizationExtensions.HasTranslation(chatter.dialogue))
        {
            ShowChatter(chatter, GREETING_DELAY);
        }
    }

    public void HandleGoodPurchased()
    {
        ShowUnusedLine(unusedThanks, data?.thanks);
    }
    
    /// <summary>
    /// Presses before the 30th show random chatter. The 30th dispatches onBotheredSignal and shows
    /// the bothered line, held 2.25 times as long. Later presses change nothing but still return
    /// true, so Submit counts as handled. Every other control returns false.
    /// </summary>
    public bool HandleInput(InputManager.Controls triggeredMappingID)
    {
        if (triggeredMappingID == InputManager.Controls.Submit)
        {
            if (numClicks < CLICKS_UNTIL_BOTHERED)
            {
                numClicks++;

                if (numClicks == CLICKS_UNTIL_BOTHERED)
                {
                    onBotheredSignal.Dispatch();
                    if (!string.IsNullOrEmpty(data?.bothered?.dialogue))
                    {
                        ShowChatter(data?.bothered, 0, 2.25f);
                    }
                }
                else
                {
                    ShowUnusedLine(unusedChatter, data?.chatter);
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Picks a random line and removes it from the pool, refilling the pool from linesData once it
    /// is empty, so with three lines each is shown once before any repeats. A line without a
    /// translation is still removed but shows nothing.
    /// </summary>
    private void ShowUnusedLine(List<MerchantChatter> unusedLines, List<MerchantChatter> linesData)
    {
        // set up initial unusedLines for this merchant appearance
        if (unusedLines.Count <= 0 && !linesData.IsNullOrEmpty())
        {
            unusedLines.AddRange(linesData);
        }

        if (unusedLines.Count > 0)
        {
            var chatter = unusedLines.RandomElement(RngId.Chatter);
            unusedLines.Remove(chatter);

            if (LocalizationExtensions.HasTranslation(chatter.dialogue))
            {
                ShowChatter(chatter);
            }
        }
    }

    private void ShowChatter(MerchantChatter chatter,
        float delay = 0, float lengthMultiplier = 1)
    {
        // Merchants without ShowInHR stay silent in Matchmaker runs. Returning here also skips
        // restarting idleCountdown.
        if (!data.ShowInHR && this.saveManager.GetRunType() == RunType.Matchmaker)
        {
            return;
        }
        
        speechBubbleLabel.SetTextSafe(chatter.dialogue.Localize());

        // Cancels the previous line's tweens so a new line restarts the pop-in and the fade
        // schedule cleanly.
        speechBubble.transform.DOKill();
        speechBubble.transform.SetScale(0, 0, float.NaN);
        // The bubble starts collapsed and scales up with an OutBack ease after the delay. The
        // character animation and sound start with this tween, not immediately.
        speechBubble.transform.DOScale(1, BUBBLE_IN_DURATION)
            .SetEase(Ease.OutBack)
            .SetDelay(delay)
            .OnStart(() => PlayAnimation(chatter.animation, chatter.chatterSfx));
        
        speechBubble.DOKill();
        // Alpha is set to full at once, so visibility during the delay comes only from the scale.
        // The fade begins after delay plus show time times lengthMultiplier; for example 0.5 + 3 ×
        // 1 = 3.5 s for a greeting if merchantChatterShowTime were 3.
        speechBubble.alpha = 1;
        speechBubble.DOFade(0, BUBBLE_OUT_DURATION)
            .SetDelay(delay + timingData.merchantChatterShowTime * lengthMultiplier);

        // This ignores lengthMultiplier, so while the 2.25× bothered line is up, the next idle
        // action can start before its bubble fades.
        idleCountdown = delay + timingData.merchantChatterShowTime + timingData.merchantChatterIdleTime;
    }

    private void PlayAnimation(MerchantAnimation animation, MerchantChatterSFX sfxName)
    {
        if (characterAnimation == null)
        {
            return;
        }
    
        switch (animation)
        {
            case MerchantAnimation.NONE:
            case MerchantAnimation.Idle:
                break;
            default:
                characterAnimation.AnimationState.SetAnimation(0, data.GetAnimationName(animation), false);
                PlaySFX(sfxName);
                break;
        }
        // Idle is queued to loop after any one-shot animation, so the character returns to idle
        // when it ends. For NONE or Idle, only this queuing happens and no sound plays.
        characterAnimation.AnimationState.AddAnimation(0, data.GetAnimationName(MerchantAnimation.Idle), true, 0);
    }

    /// <summary>
    /// Dispatches the cue only once the previous sound's cooldown has run out, then restarts the
    /// cooldown from data.SfxTimeout.
    /// </summary>
    public void PlaySFX(MerchantChatterSFX sfxName)
    {
        if (this.CanPlaySFX())
        {
            SoundManager.PlaySfxSignal.Dispatch(MerchantCharacterData.GetSFXCue(sfxName));
            sfxTimeout = data.SfxTimeout;
        }
    }

    private bool CanPlaySFX()
    {
        return sfxTimeout <= 0;
    }
}
