using System;
using System.Collections.Generic;
using DG.Tweening;
using LansaLix;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public sealed class CardAnimator : MonoBehaviour, IClient
{
    public static Signal<CardUI, HandUI.DiscardEffect> CardMovementAnimationStarted = new Signal<CardUI, HandUI.DiscardEffect>();
    public static Signal<CardUI> CardMovementAnimationFinished = new Signal<CardUI>();
    public static Signal<CardAnimationParameters> DoCardMovementAnimation = new Signal<CardAnimationParameters>();
    public static Signal<CardUI, HandUI.HandVFX> DoHandCardVFX = new Signal<CardUI, HandUI.HandVFX>();

    public delegate CardTransformData GetAssociatedCardTransform();

    public struct CardAnimationParameters
    {
        // The card to use for animation
        public CardState cardState;
        public CardUI cardUI;
        public HandUI handUI;

        // Whether the associated card was played by the player
        public bool wasPlayed;

        public HandUI.DiscardEffect discardEffect;

        // Delay for spawning the VFX
        public float effectDelay;

        // The current index of this animating card, out of the total num of this same card currently animating, so used for sequence card animations like upgrade showcases
        public int currentCardIndex;
        public int maxCardsToShowcase;

        public CardPile sourcePile;

        // Where to send the animating card
        public Vector3 targetLocation;
        public Vector3 targetRotation;
        public float targetScale;
        public RewardType? rewardReceiver;

        // What side of Hand to start the card at if adding
        public CardAnimator.Side startSide;

        // Associate a delegate to call when the card animation are complete
        public System.Action animCompleteCallback;

        private bool createNewCardUI;

        public GetAssociatedCardTransform transformRetrieval;

        // If set, the animation will start with Card State and then upgrade to the Card State After Upgrade
        public CardState cardStateAfterUpgrade;

        public bool showingReform;
        public bool moveToTargetLocation;

        public static CardAnimationParameters FromCardState(CardState card, HandUI handUI, Vector3 target, Vector3 targetRotation, HandUI.DiscardEffect discardEffect = HandUI.DiscardEffect.Default)
        {
            return new CardAnimationParameters
            {
                cardState = card,
                handUI = handUI,
                wasPlayed = false,
                discardEffect = discardEffect,
                effectDelay = 0.0f,
                currentCardIndex = 1,
                maxCardsToShowcase = 1,
                targetLocation = target,
                targetRotation = targetRotation,
                createNewCardUI = true,
                startSide = Side.Bottom,
                moveToTargetLocation = true,
                sourcePile = CardPile.None
            };
        }

        public static CardAnimationParameters FromExistingCardUI(CardUI cardUI, HandUI handUI, bool wasPlayed, HandUI.DiscardEffect discardEffect, float effectDelay, Vector3 targetLocation, System.Action animCompleteCallback = null)
        {
            return new CardAnimationParameters
            {
                createNewCardUI = false,
                cardUI = cardUI,
                handUI = handUI,
                wasPlayed = wasPlayed,
                discardEffect = discardEffect,
                effectDelay = effectDelay,
                targetLocation = targetLocation,
                animCompleteCallback = animCompleteCallback,
                moveToTargetLocation = true,
                sourcePile = CardPile.None
            };
        }

        public bool NewCardCreated()
        {
            return createNewCardUI;
        }
    }

    public struct CardTransformData
    {
        public Vector3 position;
        public Vector3 rotation;
        public float scale;
    }

    public enum Side
    {
        Top,
        Left,
        Right,
        Bottom
    }

    public sealed class CardUpgradeAnimationInfo
    {
        public readonly CardState cardStateBefore;
        public readonly CardUpgradeState cardUpgrade;

        public CardPile sourcePile;
        public CardPile targetPile;
        public CardAnimator.GetAssociatedCardTransform transformRetrieval;

        public int cardUpgradedIndex;
        public int totalCardsUpgraded;

        public CardUpgradeAnimationInfo(CardState cardStateBefore, CardUpgradeState cardUpgrade, CardPile sourcePile = CardPile.None, CardPile targetPile = CardPile.DeckPileTop, int cardUpgradedIndex = 1, int totalCardsUpgraded = 1)
        {
            this.cardStateBefore = cardStateBefore;
            this.cardUpgrade = cardUpgrade;
            this.sourcePile = sourcePile;
            this.targetPile = targetPile;
            this.cardUpgradedIndex = cardUpgradedIndex;
            this.totalCardsUpgraded = totalCardsUpgraded;
        }
    }

    [SerializeField]
    private BalanceData balanceData;

    // Refs
    [SerializeField]
    CardUI cardPrefab;

    [SerializeField]
    Transform cardPrefabPoolRoot; // pool/disable Card Prefabs when inactive

    [SerializeField]
    Transform addedCardArea;

    private CardPoolUtility _cardPool = new CardPoolUtility();

    // Card VFX

    // VFX Pools
    [SerializeField]
    VFXData cardPlayedFX;

    [SerializeField]
    VFXData spellPlayedFX;

    [SerializeField]
    VFXData cardWithExhaustPlayedFX;

    [SerializeField]
    VFXData cardWithPurgePlayedFX;

    [SerializeField]
    VFXData cardRevealFX;

    [SerializeField]
    VFXData cardReformFX;

    [SerializeField]
    GameObject cardFreezeFX;

    [SerializeField]
    GameObject cardEnhanceFX;

    int currentlyAddedCards;

    private ScreenManager screenManager;
    private SoundManager soundManager;
    private CardStatistics cardStatistics;
    private MonsterManager monsterManager;
    private HeroManager heroManager;
    private RelicManager relicManager;
    private SaveManager saveManager;
    private GameVFXManager gameVfxManager;
    private FloatingRewardManager floatingRewardManager;
    private GameScreen gameScreen;

    private List<Sequence> animationSequences = new List<Sequence>();
    private List<Tween> spawnEffectTweens = new List<Tween>();
    private List<Tween> cardPlayedTweens = new List<Tween>();

    private List<int> occupiedCardShownPositionIndices = new List<int>();

    private BalanceData.AnimationTimingData timingData { get { return balanceData.GetAnimationTimingData(); } }

    private RectTransform rectTransform;

    private void Start()
    {
        DepInjector.AddClient(this);
        InitCardUIPool();
        DoCardMovementAnimation.AddListener(PlayCardMovementAnimation);
        DoHandCardVFX.AddListener(PlayHandCardVFX);
        DoClearRecentCardUpgrades.AddListener(ClearRecentCardUpgrades);
        DoAddRecentCardUpgrade.AddListener(AddRecentCardUpgrade);
        DoRecentCardUpgradeAnimations.AddListener(PlayRecentCardUpgradeAnimations);
    }
    private void OnDestroy()
    {
        DepInjector.RemoveClient(this);
        DoCardMovementAnimation.RemoveListener(PlayCardMovementAnimation);
        DoHandCardVFX.RemoveListener(PlayHandCardVFX);
        DoClearRecentCardUpgrades.RemoveListener(ClearRecentCardUpgrades);
        DoAddRecentCardUpgrade.RemoveListener(AddRecentCardUpgrade);
        DoRecentCardUpgradeAnimations.RemoveListener(PlayRecentCardUpgradeAnimations);

        PruneTweenList(ref animationSequences, cleanAll: true);
        PruneTweenList(ref spawnEffectTweens, cleanAll: true);
        PruneTweenList(ref cardPlayedTweens, cleanAll: true);
    }
    private void AddTweenToList<T>(ref List<T> list, T tween) where T : Tween
    {
        list.Add(tween);
    }

    private void PruneTweenList<T>(ref List<T> list, bool cleanAll = false) where T : Tween
    {
        for (int i = list.Count - 1; i >= 0; i--)
        {
            if (cleanAll || !list[i].IsActive() || list[i].IsActive() && list[i].IsComplete())
            {
                list[i].Kill(false);
                list.RemoveAt(i);
            }
        }
    }

    //
    // CardUI Pool
    //

    private void InitCardUIPool()
    {
        _cardPool.InitCardPool(cardPrefab, (cardUI) =>
        {
            if (cardUI != null)
            {
                cardUI.SetCardVisibleAndInteractable(false);
            }
        }, cardPrefabPoolRoot);
    }

    public CardUI SpawnCardUI()
    {
        CardUI cardUI = _cardPool?.SpawnCardUI();
        if (cardUI != null)
        {
            cardUI.SetCardVisibleAndInteractable(true);
            cardUI.transform.rotation = Quaternion.identity;
            cardUI.transform.localScale = Vector3.one;
        }

        return cardUI;
    }

    public void DespawnCardUI(CardUI card)
    {
        card.transform.SetParent(cardPrefabPoolRoot);
        card.SetCardVisibleAndInteractable(false);
        _cardPool.DespawnCardUI(card);
    }

    public void PlayHandCardVFX(CardUI cardUI, HandUI.HandVFX vfxType)
    {
        switch (vfxType)
        {
            case HandUI.HandVFX.Freeze:
                {
                    if (cardFreezeFX != null && cardUI.GetFreezeTriggerFxTransform() != null)
                    {
                        var fx = gameVfxManager?.SpawnVfx(cardFreezeFX, Vector3.zero, true, false, true);
                        fx?.transform.SetParentKeepLocalScale(cardUI.GetFreezeTriggerFxTransform());
                    }
                    break;
                }
        }
    }

    // IMPORTANT - The Signal function that is called from elsewhere is PlayCardMovementAnimation - it links to destination by defining parameters.targetLocation and setting it to the CardState's Destination
    public void PlayCardMovementAnimation(CardAnimationParameters parameters)
    {
        CardUI cardUI = parameters.cardUI;

        if (parameters.NewCardCreated())
        {
            cardUI = SpawnCardUI();
            cardUI.transform.position = GetStartPosition(parameters.startSide);
            cardUI.transform.rotation = addedCardArea.rotation;

            cardUI.transform.SetScale(0, 0, 0);
            cardUI.SetUIState(CardUI.CardUIState.Hand); // Hides all badges/listeners/etc.

            cardUI.ApplyStateToUI(parameters.cardState, cardStatistics, monsterManager, heroManager, relicManager, saveManager, saveManager.GetMastery(parameters.cardState));
            cardUI.SetCardVisible(false);
            cardUI.EnableInteractivity(false);

            cardUI.transform.SetAsFirstSibling();

            if (parameters.cardStateAfterUpgrade != null)
            {
                cardUI.ShowUpgradeSlots(parameters.cardStateAfterUpgrade.GetVisibleUpgradeCount()); // For showcasing different upgrade states
            }
        }

        // Attach trail particles, NOTE - Attach particle FX needs to be AFTER ApplyStateToUI, so we know the target location if there are any particles to show attached to that
        // Trail for card playing

        var animTrail = CardTrailManager.TrailType.Normal;
        if (parameters.showingReform)
        {
            animTrail = CardTrailManager.TrailType.Consume;
        }
        else if (parameters.discardEffect != HandUI.DiscardEffect.Default)
        {
            animTrail = CardTrailManager.TrailType.Discard;
        }

        CardTrailManager.TrailLocation trailLocation = parameters.NewCardCreated() ? CardTrailManager.TrailLocation.Hand : CardTrailManager.TrailLocation.HUD; // Somewhat hacky way of determining if the Card Animation is for Adding to hand

        CardTrail cardTrailFX = gameVfxManager.CardTrailManager.AttachTrail(cardUI.transform, animTrail, trailLocation);

        VFXData cardFXToPlay = null;
        switch (parameters.discardEffect)
        {
            case HandUI.DiscardEffect.Exhausted:
                parameters.targetLocation = GetPileLocation(CardPile.ExhaustedPile, false);
                cardFXToPlay = cardWithExhaustPlayedFX;
                break;
            case HandUI.DiscardEffect.Purged:
                // Leave Target Location to be destroyed or overwritten
                cardFXToPlay = cardWithPurgePlayedFX;
                break;
            case HandUI.DiscardEffect.PlayedMonster:
                cardFXToPlay = cardPlayedFX;
                break;
            default:
                break;
        }

        if (parameters.wasPlayed)
        {
            cardUI.AnimatePlay(cardFXToPlay == null, parameters.effectDelay);
            parameters.effectDelay += timingData.cardPlayAnimationDuration; // Animation length
        }

        if (cardFXToPlay != null)
        {
            PruneTweenList(ref spawnEffectTweens);

            float storedDiscardPlayDelay = parameters.effectDelay;

            Sequence spawnEffectSequence = DOTween.Sequence();
            AddTweenToList(ref spawnEffectTweens, spawnEffectSequence);

            // Time gradually moving to target destination before playing effect
            float storedEffectDelay = Mathf.Max(0, parameters.effectDelay - cardFXToPlay.GetCardPlayedFXDisappearTime()); // Play FX before destruction
            spawnEffectSequence.AppendInterval(storedEffectDelay);
            parameters.effectDelay = storedEffectDelay; // New Effect delay start point

            spawnEffectSequence.AppendCallback(() =>
            {
                if (cardUI != null)
                {
                    if (cardUI.transform != null)
                    {
                        var playedFX = gameVfxManager?.SpawnVfx(cardFXToPlay.gameObject, Vector3.zero, false, false, true);
                        playedFX?.transform.SetParentKeepLocalScale(cardUI.transform);
                    }
                }
            });
            spawnEffectSequence.AppendInterval(cardFXToPlay.GetCardPlayedFXDisappearTime());
            parameters.effectDelay += cardFXToPlay.GetCardPlayedFXDisappearTime();

            if (cardFXToPlay.GetShouldShake())
            {
                spawnEffectSequence.InsertCallback(storedEffectDelay + cardFXToPlay.GetShakeDelay(), () =>
                {
                    gameVfxManager.CardTrailManager.ReleaseTrail(cardTrailFX, forceStop: true); // Ensures that card remains attached to tween while animating below (screen shake), and releases properly
                    screenManager.ShakeCamera(cardFXToPlay.GetShakeParams());
                });
            }

            spawnEffectSequence.AppendCallback(() =>
            {
                cardUI.SetCardVisibleAndInteractable(false);
            });


            if (parameters.discardEffect == HandUI.DiscardEffect.Exhausted)
            {
                CardTrail followupTrail = null;
                spawnEffectSequence.AppendInterval(cardFXToPlay.GetParticleSystem().main.duration * 1.0f);

                // Reform VFX to "Consumed" style
                spawnEffectSequence.AppendCallback(() =>
                {
                    followupTrail = gameVfxManager.CardTrailManager.AttachTrail(cardUI.transform, CardTrailManager.TrailType.Consume, trailLocation);
                });

                spawnEffectSequence.Append(cardUI.AnimateDiscard(parameters.targetLocation, storedDiscardPlayDelay));

                spawnEffectSequence.AppendCallback(() =>
                {
                    gameVfxManager.CardTrailManager.ReleaseTrail(followupTrail);
                });

                parameters.effectDelay += cardFXToPlay.GetParticleSystem().main.duration;
                parameters.effectDelay += timingData.cardDiscardAnimationDuration;
            }

            parameters.effectDelay += storedDiscardPlayDelay; // Original Delay
        }
        else
        {
            if (parameters.rewardReceiver != null)
            {
                var reciever = floatingRewardManager?.GetReciever((RewardType)parameters.rewardReceiver);
                if (reciever != null)
                {
                    // Point will be updated in animation to float to that location
                    parameters.targetLocation = floatingRewardManager.GetReciever(((RewardType)parameters.rewardReceiver)).transform.position;
                }
            }

            float originalDelay = parameters.effectDelay;

            float addSpecialAnimWaitTime = 0.0f;
            bool isUpgraded = parameters.cardStateAfterUpgrade != null;

            PruneTweenList(ref animationSequences);

            Sequence cardAssembleSequence = DOTween.Sequence();
            AddTweenToList(ref animationSequences, cardAssembleSequence);

            if (parameters.NewCardCreated())
            {
                currentlyAddedCards++;
                CardAddedAnimationStarted.Dispatch(currentlyAddedCards);

                addSpecialAnimWaitTime = isUpgraded ? saveManager.GetActiveTiming().cardShowDelayBeforeUpgrade
                                        : parameters.showingReform ? 0.0f
                                        : saveManager.GetActiveTiming().addBattleCardShowDelay;

                Vector3 cardsTargetLocation = addedCardArea.position;

                if (parameters.sourcePile != CardPile.None)
                {
                    if (parameters.sourcePile == CardPile.ExhaustedPile)
                    {
                        float insertDelay = Mathf.Max(0.4f, timingData.cardConsumeReturnAnimationDuration);
                        parameters.effectDelay += insertDelay;
                    }
                    else
                    {
                        parameters.effectDelay += timingData.cardDrawAnimationDuration;
                    }
                    cardsTargetLocation = GetPileLocation(parameters.sourcePile, false);
                }
                else
                {
                    parameters.effectDelay += timingData.cardAddedAnimationDuration;
                }

                cardAssembleSequence.Append(cardUI.AnimateCardAdded(addedCardArea.position, parameters, cardsTargetLocation, addSpecialAnimWaitTime, ref occupiedCardShownPositionIndices,
                (index) =>
                {
                    occupiedCardShownPositionIndices.Remove(index);
                }
                ));

                // Add delay
                parameters.effectDelay += addSpecialAnimWaitTime;

                if (isUpgraded)
                {
                    float upgradeAnimTime = 0;

                    // Add Reform FX Immediately When spawned on top of existing Card
                    cardAssembleSequence.AppendCallback(() =>
                    {
                        var effectSpawn = gameVfxManager?.SpawnVfx(cardEnhanceFX, cardUI.transform.position, false, false, true);
                        effectSpawn?.transform.SetParentKeepLocalScale(transform, true);
                    });

                    var cardDisplayWaitTime = 0.5f;
                    cardAssembleSequence.AppendInterval(cardDisplayWaitTime);
                    parameters.effectDelay += cardDisplayWaitTime;

                    // Better than seeing the work happen live, besides the texture change
                    cardAssembleSequence.Append(cardUI.DoUpgradeSequence(parameters.cardStateAfterUpgrade, out upgradeAnimTime, cardStatistics, saveManager, monsterManager, heroManager, relicManager, false, true));
                    parameters.effectDelay += upgradeAnimTime;

                    var upgradedShowTime = saveManager.GetActiveTiming().cardShowDelayAfterUpgrade;
                    cardAssembleSequence.AppendInterval(upgradedShowTime);
                    parameters.effectDelay += upgradedShowTime;
                }
                else if (parameters.showingReform)
                {
                    cardAssembleSequence.AppendCallback(() =>
                    {
                        var effectSpawn = gameVfxManager?.SpawnVfx(cardReformFX.gameObject, Vector3.zero, true, false, true);
                        effectSpawn?.transform.SetParentKeepLocalScale(cardUI.transform);

                        // Reform VFX to "regular" style
                        gameVfxManager.CardTrailManager.ReleaseTrail(cardTrailFX);
                        cardTrailFX = gameVfxManager.CardTrailManager.AttachTrail(cardUI.transform, CardTrailManager.TrailType.Normal, trailLocation);
                    });

                    cardAssembleSequence.AppendInterval(cardReformFX.GetCardPlayedFXDisappearTime());
                    parameters.effectDelay += cardReformFX.GetCardPlayedFXDisappearTime();

                    cardAssembleSequence.AppendCallback(() =>
                    {
                        cardUI.SetCardVisible(true);
                    });

                    cardAssembleSequence.AppendInterval(cardReformFX.GetDuration() - cardReformFX.GetCardPlayedFXDisappearTime());
                    parameters.effectDelay += (cardReformFX.GetDuration() - cardReformFX.GetCardPlayedFXDisappearTime());
                }
                else
                {
                    var effectSpawn = gameVfxManager?.SpawnVfx(cardRevealFX.gameObject, cardUI.transform.position, false, false, true); // Play VFX
                    effectSpawn?.transform.SetParentKeepLocalScale(transform, true);

                    if (cardRevealFX.GetShouldShake())
                    {
                        DOVirtual.DelayedCall(cardRevealFX.GetShakeDelay(), () =>
                        {
                            screenManager.ShakeCamera(cardRevealFX.GetShakeParams());
                        });
                    }
                }
            }


            if (parameters.moveToTargetLocation)
            {
                parameters.effectDelay += timingData.cardDiscardAnimationDuration;
                if (parameters.discardEffect == HandUI.DiscardEffect.Default)
                {
                    cardAssembleSequence.OnComplete(() =>
                    {
                        MoveToTargetLocation(parameters, cardUI, originalDelay);
                    });
                }
                else // Various discard animations
                {
                    if (parameters.wasPlayed && parameters.discardEffect == HandUI.DiscardEffect.Default)
                    {
                        cardAssembleSequence.AppendCallback(() =>
                        {
                            if (cardUI != null)
                            {
                                if (cardUI.transform != null)
                                {
                                    var playedFX = gameVfxManager?.SpawnVfx(spellPlayedFX.gameObject, Vector3.zero, false, false, true);
                                    playedFX?.transform.SetParentKeepLocalScale(cardUI.transform);
                                }
                            }
                        });

                        cardAssembleSequence.AppendInterval(spellPlayedFX.GetCardPlayedFXDisappearTime());
                        parameters.effectDelay += spellPlayedFX.GetCardPlayedFXDisappearTime();
                    }

                    cardAssembleSequence.Append(cardUI.AnimateDiscard(parameters.targetLocation, originalDelay));
                }
            }

            CardMovementAnimationStarted.Dispatch(cardUI, parameters.discardEffect);
        }

        PruneTweenList(ref cardPlayedTweens);

        // Put card back in pool after animation completes
        Tween killCardWhenDone = DOVirtual.DelayedCall(parameters.effectDelay, () =>
        {
            parameters.animCompleteCallback?.Invoke();

            CardMovementAnimationFinished.Dispatch(cardUI);

            var keepTrail = false;
            if (parameters.NewCardCreated() && parameters.discardEffect == HandUI.DiscardEffect.Default)
            {
                keepTrail = true;
            }

            gameVfxManager.CardTrailManager.ReleaseTrail(cardTrailFX, keepTrail);

            if (parameters.NewCardCreated())
            {
                currentlyAddedCards--;
                CardAddedAnimationFinished.Dispatch(currentlyAddedCards);
                DespawnCardUI(cardUI);
            }
            else
            {
                // Tumbleweed if still live
                cardUI.SetCardVisibleAndInteractable(false);
            }
        }, false);
        AddTweenToList(ref cardPlayedTweens, killCardWhenDone);
    }

    public static Signal<int> CardAddedAnimationStarted = new Signal<int>();
    public static Signal<int> CardAddedAnimationFinished = new Signal<int>();

    private void MoveToTargetLocation(CardAnimationParameters animationParameters, CardUI cardUI, float originalDelay)
    {
        var targetLocation = animationParameters.targetLocation;
        Vector3 targetRotation = animationParameters.targetRotation;
        float targetScale = animationParameters.targetScale;

        if (animationParameters.transformRetrieval != null)
        {
            CardTransformData transformData = animationParameters.transformRetrieval();
            targetLocation = transformData.position;
            targetRotation = transformData.rotation;
            targetScale = transformData.scale;
        }

        Sequence cardMovementSequence = cardUI.AnimateMovement(targetLocation, targetRotation, targetScale, originalDelay);

        AddTweenToList(ref animationSequences, cardMovementSequence);
    }

    private Vector3 GetStartPosition(Side side)
    {
        if (!rectTransform)
            rectTransform = transform.GetComponent<RectTransform>();

        var cornerPositions = new Vector3[4]; //1 - BottomLeft, 2 - TopLeft, 3 - TopRight, 4 - BottomRight
        rectTransform.GetWorldCorners(cornerPositions); // returns the 4 corners of the rect in world coordinates

        var bottomLeft = cornerPositions[0];
        var topRight = cornerPositions[2];
        var centerPosition = (bottomLeft + topRight) / 2;

        switch (side)
        {
            case Side.Bottom:
                return new Vector3(centerPosition.x, bottomLeft.y);
            case Side.Top:
                return new Vector3(centerPosition.x, topRight.y);
            case Side.Left:
                return new Vector3(bottomLeft.x, centerPosition.y);
            case Side.Right:
                return new Vector3(topRight.x, centerPosition.y);
            default:
                return Vector3.zero;
        }
    }

#region Recent Card Upgrade
    private List<CardUpgradeAnimationInfo> recentCardUpgrades = new List<CardUpgradeAnimationInfo>(capacity: 4);

    public static Signal DoClearRecentCardUpgrades = new Signal();
    public static Signal<CardUpgradeAnimationInfo> DoAddRecentCardUpgrade = new Signal<CardUpgradeAnimationInfo>();
    public static Signal<System.Action, HandUI> DoRecentCardUpgradeAnimations = new Signal<System.Action, HandUI>();

    private void ClearRecentCardUpgrades()
    {
        if (saveManager.PreviewMode)
            return;
        recentCardUpgrades.Clear();
    }

    private void AddRecentCardUpgrade(CardUpgradeAnimationInfo animationInfo)
    {
        if (saveManager.PreviewMode)
            return;

        // Sets up upgrade previews so we can see in Screen space prior to applying to gamestate
        CardData cardData = saveManager.GetAllGameData().FindCardData(animationInfo.cardStateBefore.GetCardDataID());
        CardUI.StateParams uiParams = new CardUI.StateParams() { uiState = CardUI.CardUIState.Screen, cardStats = cardStatistics };
        CardState cardStateAfterUpgrade = CardManager.GetUpgradedCardState(cardData, animationInfo.cardStateBefore, (CardUpgradeState)null, uiParams, relicManager, saveManager, saveManager.GetAllGameData());
        CardUpgradeState cardUpgradeCopy = new CardUpgradeState();
        cardUpgradeCopy.Setup(animationInfo.cardUpgrade); // Imperative to pass a COPY and not the original CardUpgradeState, due to applying it to the gameState OR BELOW. Clean up CardState here to make code not explode later
        CardAnimator.CardUpgradeAnimationInfo recentInfo = new CardUpgradeAnimationInfo(cardStateAfterUpgrade, cardUpgradeCopy, animationInfo.sourcePile, animationInfo.targetPile, animationInfo.cardUpgradedIndex, animationInfo.totalCardsUpgraded);
        recentInfo.transformRetrieval = animationInfo.transformRetrieval; // Copy the transform retrieval function from the original animation info
        recentCardUpgrades.Add(recentInfo);
    }

    private void PlayRecentCardUpgradeAnimations(System.Action animCompleteCallback = null, HandUI handUI = null)
    {
        if (saveManager.PreviewMode)
            return;

        if (recentCardUpgrades.Count == 0)
        {
            if (animCompleteCallback != null)
            {
                animCompleteCallback();
            }
            return;
        }

        System.Action completeAction = animCompleteCallback;

        // By default, all cards are processed and animated. Reverse order is required to pass the previous card delegate as the completion handler for the next card
        for (int i = recentCardUpgrades.Count - 1; i >= 0; i--)
        {
            CardUpgradeAnimationInfo animInfo = recentCardUpgrades[i];

            // Sets up upgrade previews so we can see in Screen space prior to applying to gamestate
            CardData cardData = saveManager.GetAllGameData().FindCardData(animInfo.cardStateBefore.GetCardDataID());
            CardUI.StateParams uiParams = new CardUI.StateParams() { uiState = CardUI.CardUIState.Screen, cardStats = cardStatistics };
            CardState cardStateAfterUpgrade = CardManager.GetUpgradedCardState(cardData, animInfo.cardStateBefore, animInfo.cardUpgrade, uiParams, relicManager, saveManager, saveManager.GetAllGameData());
            var animParameters = CardAnimationParameters.FromCardState(animInfo.cardStateBefore, handUI, Vector3.zero, Vector3.zero, HandUI.DiscardEffect.None); // handUI optional parameter
            {
                animParameters.cardStateAfterUpgrade = cardStateAfterUpgrade;

                // Completion callbacks
                animParameters.animCompleteCallback = completeAction;

                animParameters.sourcePile = animInfo.sourcePile;
                animParameters.targetLocation = GetPileLocation(animInfo.targetPile, useScreenSpace: true);
                animParameters.transformRetrieval = animInfo.transformRetrieval;
                animParameters.currentCardIndex = animInfo.cardUpgradedIndex;
                animParameters.maxCardsToShowcase = animInfo.totalCardsUpgraded;

                if (animInfo.targetPile == CardPile.None)
                {
                    animParameters.moveToTargetLocation = false;
                }

            }

            if (i > 0)
            {
                completeAction = () =>
                {
                    PlayCardMovementAnimation(animParameters);
                };
            }
            else
            {
                PlayCardMovementAnimation(animParameters);
            }
        }

        recentCardUpgrades.Clear();
    }

#endregion

    private Vector3 GetPileLocation(CardPile cardPile, bool useScreenSpace = true)
    {
        Vector3 result = Vector3.zero;
        switch (cardPile)
        {
            case CardPile.DeckPile:
            case CardPile.DeckPileTop:
                if (gameScreen != null)
                {
                    result = gameScreen.GetDrawPileLocation(useScreenSpace);
                }
                break;
            case CardPile.DiscardPile:
                if (gameScreen != null)
                {
                    result = gameScreen.GetDiscardPileLocation(useScreenSpace);
                }
                break;
            case CardPile.ExhaustedPile:
                if (gameScreen != null)
                {
                    result = gameScreen.GetConsumePileLocation(useScreenSpace, true);
                }
                break;
            case CardPile.EatenPile:
                if (gameScreen != null)
                {
                    result = gameScreen.GetEatenPileLocation(useScreenSpace);
                }
                break;
        }

        return result;
    }

    public void NewProviderAvailable(IProvider newProvider)
    {
        DepInjector.MapProvider(newProvider, ref screenManager);
        DepInjector.MapProvider(newProvider, ref heroManager);
        DepInjector.MapProvider(newProvider, ref relicManager);
        DepInjector.MapProvider(newProvider, ref saveManager);
        DepInjector.MapProvider(newProvider, ref monsterManager);
        DepInjector.MapProvider(newProvider, ref soundManager);
        DepInjector.MapProvider(newProvider, ref gameScreen);
        DepInjector.MapProvider(newProvider, ref cardStatistics);
        DepInjector.MapProvider(newProvider, ref floatingRewardManager);

        // Need to make sure our pool is large enough to house all the particles that might be played at once
        if (DepInjector.MapProvider(newProvider, ref gameVfxManager))
        {
            gameVfxManager.SetupVfxPool(cardPlayedFX.gameObject, null, (uint)balanceData.GetMaxHandSize(), 2);
            gameVfxManager.SetupVfxPool(spellPlayedFX.gameObject, null, (uint)balanceData.GetMaxHandSize(), 2);
            gameVfxManager.SetupVfxPool(cardWithExhaustPlayedFX.gameObject, null, (uint)balanceData.GetMaxHandSize(), 2);
            gameVfxManager.SetupVfxPool(cardWithPurgePlayedFX.gameObject, null, 3, 2);
            gameVfxManager.SetupVfxPool(cardRevealFX.gameObject, null, 5, 2);
            gameVfxManager.SetupVfxPool(cardFreezeFX, null, 3, 2);
            gameVfxManager.SetupVfxPool(cardEnhanceFX, null, 3, 2);
            gameVfxManager.SetupVfxPool(cardReformFX.gameObject, null, 3, 2);
        }
    }

    public void NewProviderFullyInstalled(IProvider newProvider)
    {
    }

    public void ProviderRemoved(IProvider removeProvider)
    {
    }
}
