/*
 * Opening screen of a run: it lists the run's boss scenarios and its starting showcase cards. On
 * close, it plays a sequence that flies each card off as a floating reward and then fades out. The
 * save and relic managers arrive through the provider callbacks and are required by CanInitialize.
 * The floating reward manager only enables the card fly-off. The open flag makes Close run once
 * per opening.
 */
using DG.Tweening;
using LansaLix;
using System.Collections.Generic;
using UnityEngine;

public class RunOpeningScreen : UIScreen
{
    [SerializeField] private FaderUI overlay;
    [SerializeField] private CanvasGroup contentCanvasGroup;

    [Space, SerializeField] private List<BossDetailsUI> bossDetailsUIs;
    [SerializeField] private GameObject cardSectionRoot;
    [SerializeField] private LayoutGroupReplacementElement cardLayout;
    [SerializeField] private CardTooltipHelper cardTooltipHelper;
    [SerializeField] private GameUISelectableButton confirmButton;

    private SaveManager saveManager;
    private RelicManager relicManager;
    private FloatingRewardManager floatingRewardManager;
    private List<CardUI> cardUIs;
    private Sequence closeSequence;
    private bool open;

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Killing the sequence stops its pending callbacks from reaching this destroyed screen.
        closeSequence?.Kill();
    }

    protected override bool CanInitialize() => base.CanInitialize() && saveManager != null && relicManager != null;

    protected override void Initialize()
    {
        base.Initialize();

        open = true;

        overlay.Set(true);
        contentCanvasGroup.alpha = 1;
        contentCanvasGroup.interactable = true;

        var runLength = saveManager.GetRunLength();

        // Locate the boss scenarios and set them to the first UI's we have (should be enough)
        var bossIndex = 0;
        // Scans distances from the start of the run and fills the boss panels in that order. It
        // stops once every panel is used, so bosses past the last panel are left out, and unused
        // panels are not touched.
        for (var distanceIndex = 0; (distanceIndex < runLength) && (bossIndex < bossDetailsUIs.Count); ++distanceIndex)
        {
            var scenario = saveManager.GetScenarioData(distanceIndex);

            if (scenario.GetDifficulty() != ScenarioDifficulty.Boss)
            {
                continue;
            }

            bossDetailsUIs[bossIndex].Set(scenario, 0);
            ++bossIndex;
        }

        var startingCards = saveManager.StartOfRunShowcaseCards;
        cardSectionRoot.SetActive(!startingCards.IsNullOrEmpty());

        if (!startingCards.IsNullOrEmpty())
        {
            // Duplicates collapse into one card with a count. For example, starting cards A, A, B
            // give two card views: A with displayCount 2 and B with displayCount 1.
            var cardToCountMap = new Dictionary<CardData, int>();
            foreach (var card in startingCards)
            {
                cardToCountMap[card] = cardToCountMap.GetValueOrDefault(card, 0) + 1;
            }

            var cardParams = new List<CardUI.StateParams>();
            foreach (var pair in cardToCountMap)
            {
                var cardState = new CardState(pair.Key, relicManager, saveManager);

                cardParams.Add(new CardUI.StateParams()
                {
                    uiState = CardUI.CardUIState.Screen,
                    cardState = cardState,
                    masteryType = saveManager.GetMastery(cardState),
                    displayCount = pair.Value,
                    saveManager = saveManager,
                });
            }

            // Layout groups don't update properly when PopulateViewList is called here. Forcing it to enable the layout group here seems to resolve it.
            cardLayout.EnableLayoutGroup();
            // The card views are kept so that Close can fly each card off the screen.
            cardUIs = cardLayout.PopulateViewList<CardUI.StateParams, CardUI>(cardParams);
        }
    }

    public override void Close()
    {
        // A second Close while the sequence is running returns here instead of building another
        // sequence.
        if (!open)
        {
            return;
        }

        open = false;

        closeSequence = DOTween.Sequence();

        // The card fly-off needs the card section to be shown, built card views and a floating
        // reward manager. Without any one of these, the screen only fades.
        if (cardSectionRoot.activeSelf && cardUIs != null && floatingRewardManager != null)
        {
            cardLayout.DisableLayoutGroup();

            foreach (var cardUI in cardUIs)
            {
                if (cardUI.gameObject.activeSelf)
                {
                    closeSequence.AppendCallback(() =>
                    {
                        CreateFloatingReward(cardUI);
                    });
                    // Cards launch 0.15 seconds apart. With three active cards, the fade begins
                    // 0.45 seconds after the sequence starts.
                    closeSequence.AppendInterval(0.15f);
                }
            }
        }

        // A callback starts the overlay fade, and the content fade is appended right after it,
        // lasting the overlay's fade duration. base.Close runs only once the content has faded.
        closeSequence.AppendCallback(() => { overlay.FadeOff(setInitialAlpha: true); });
        closeSequence.Append(contentCanvasGroup.DOFade(0, overlay.FadeDuration));
        closeSequence.AppendCallback(() =>
        {
            base.Close();
        });
    }

    private void CreateFloatingReward(CardUI cardUI)
    {
        floatingRewardManager.CreateFloatingRewardFromObject(new FloatingRewardUI.Data()
        {
            type = RewardType.Card,
            showCount = false
        }, cardUI.gameObject, () =>
        {
            // When the floating reward finishes, the card is looked up by its state's data ID and
            // removed from the save's pending starting cards.
            var cardData = saveManager.GetAllGameData().FindCardData(cardUI.GetCardState().GetCardDataID());

            saveManager.RemoveStartingCardFromPending(cardData);

        }, endWithObjectDisabled: true);
    }

    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        switch(triggeredMappingID)
        {
            case InputManager.Controls.Cheat:
            case InputManager.Controls.Settings:
                screenManager.HandleCommonInputs(triggeredMappingID);
                break;
            case InputManager.Controls.Submit:
                // With a mouse, any submit closes the screen. With other devices, only a submit on
                // the confirm button does.
                if (InputManager.Inst.currentInputDeviceMode == InputDeviceType.Mouse || (triggeredUI != null && triggeredUI.IsGameUIComponent(confirmButton)))
                {
                    SoundManager.PlayButtonActivatedSfxSignal.Dispatch(confirmButton);
                    Close();
                }
                break;
            case InputManager.Controls.Close:
            case InputManager.Controls.Cancel:
            case InputManager.Controls.Escape:
                Close();
                break;
        }

        // Card tooltips receive every input while the card section is visible, including inputs
        // already handled by the switch above.
        if (cardSectionRoot.activeInHierarchy)
        {
            cardTooltipHelper.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);
        }

        // The input is always reported as handled, so nothing behind this screen reacts while it
        // is up.
        return true;
    }

    public override ScreenName GetScreenName() => ScreenName.RunOpening;

    public override IGameUIComponent GetDefaultGameUISelectable() => confirmButton;

    public override void NewProviderAvailable(IProvider newProvider)
    {
        base.NewProviderAvailable(newProvider);
        newProvider.MapProvider(ref saveManager);
        newProvider.MapProvider(ref relicManager);
        newProvider.MapProvider(ref floatingRewardManager);
    }

    public override void ProviderRemoved(IProvider provider)
    {
        base.ProviderRemoved(provider);
        provider.UnmapProvider(ref saveManager);
        provider.UnmapProvider(ref relicManager);
        provider.UnmapProvider(ref floatingRewardManager);
    }
}
