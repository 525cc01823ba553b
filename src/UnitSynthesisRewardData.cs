/*
 * Runs the unit synthesis flow: the player sacrifices one unit card, then picks another unit to
 * receive the upgrade the synthesis mapping gives for the sacrificed unit's character.
 * DoSynthesisFlow hides the synthesis screen's goods, DoSynthesisSelectionPurge and
 * DoSynthesisSelectionUpgrade each open the deck screen and wait for it to close, and CloseScreen
 * animates the result and shows the goods again. rewardCoroutine holds the running flow, so
 * GrantReward ignores calls until CloseScreen clears it.
 */
using LansaLix;
using LansaLix.Analytics;
using System.Collections;
using UnityEngine;

public sealed class UnitSynthesisRewardData : GrantableRewardData
{
    [Header("Unit Synthesis Reward Data")]
    [SerializeField]
    private UnitSynthesisMapping unitSynthesisMapping;
    [SerializeField]
    private CardUpgradeMaskData unitOnlyFilter;
    [SerializeField] [LocalizedTextKey]
    private string purgeCardTitleKey;
    [SerializeField] [LocalizedTextKey]
    private string upgradeUnitTitleKey;

    private Coroutine rewardCoroutine;
    
    public override GrantableRewardData.InteractionType interactionType => InteractionType.Targeted;

    public override void GrantReward(GrantParams grantParams)
    {
        // A second grant while a flow runs is dropped rather than starting a parallel flow.
        if(rewardCoroutine != null)
        {
            return;
        }

        rewardCoroutine = grantParams.screenManager.StartCoroutine(DoSynthesisFlow(grantParams));
    }

    public bool CanSynthesize(SaveManager saveManager, RelicManager relicManager)
    {
        //dont include champions
        int count = 0;

        foreach (var cardState in saveManager.GetDeckState())
        {
            if (unitOnlyFilter.FilterCard(cardState, relicManager))
            {
                // Champion monsters are not counted; two cards are needed because the upgrade pick
                // excludes the sacrificed one.
                if (cardState.IsMonsterCard() && cardState.GetSpawnCharacterData().IsChampion())
                    continue;

                count++;
            }
        }

        return count >= 2;
    }

    private IEnumerator DoSynthesisFlow(GrantParams grantParams)
    {
        var synthesisScreen = grantParams.screenManager.GetScreen(ScreenName.UnitSynthesis) as SynthesisScreen;
        yield return synthesisScreen.AnimateGoodsVisibility(false);
        yield return DoSynthesisSelectionPurge(grantParams);
    }

    private IEnumerator DoSynthesisSelectionPurge(GrantParams grantParams)
    {
        CardState cardToPurge = null;
        var synthesisScreen = grantParams.screenManager.GetScreen(ScreenName.UnitSynthesis) as SynthesisScreen;

        DoUIScreenConfirmationFlow(ScreenName.Deck, grantParams, (screen, screenSetupConfirmation) =>
        {
            (screen as DeckScreen).Setup(new DeckScreen.Params
            {
                mode = DeckScreen.Mode.SynthesisSelectionPurge,
                showCancel = true,
                cardUpgradeMaskData = unitOnlyFilter,
                titleKey = purgeCardTitleKey
            });

            (screen as DeckScreen).AddDeckScreenCardStateChosenDelegate(returnedCardState =>
            {
                cardToPurge = returnedCardState;
            });
        }, RewardGrantedCallbackTiming.OnItemChosen);

        // Waits for the deck screen to close, whether a card was chosen or the pick was cancelled.
        yield return new WaitUntil(() => !grantParams.screenManager.GetScreenActive(ScreenName.Deck));

        if (cardToPurge != null)
        {
            // Tracks the purge before any deck change; the card is only removed later, once an
            // upgrade target is chosen.
            AnalyticsProps analytisc = saveManager.CreateCommonAnalyticsProps();
            analytisc["CardPurged"] = new AnalyticsValueString(cardToPurge.GetAssetName());
            LansaLix.Analytics.Analytics.Track("SynthesisPurgeCard", analytisc);

            //sacrifice visuals first
            yield return synthesisScreen.SacrificeUnit(cardToPurge);

            yield return DoSynthesisSelectionUpgrade(grantParams, cardToPurge);
        }
        else
        {
            // Cancelling the sacrifice closes the flow with the deck unchanged.
            yield return CloseScreen(grantParams);
        }
    }

    private IEnumerator DoSynthesisSelectionUpgrade(GrantParams grantParams, CardState cardToPurge)
    {
        // The upgrade is looked up from the mapping by the sacrificed unit's character data.
        var upgradeData = unitSynthesisMapping.GetUpgradeData(cardToPurge.GetSpawnCharacterData());
        CardState cardToUpgrade = null;
        var synthesisScreen = grantParams.screenManager.GetScreen(ScreenName.UnitSynthesis) as SynthesisScreen;

        DoUIScreenConfirmationFlow(ScreenName.Deck, grantParams, (screen, screenSetupConfirmation) =>
        {
            (screen as DeckScreen).Setup(new DeckScreen.Params
            {
                mode = DeckScreen.Mode.SynthesisSelectionUpgrade,
                cardTypeFilter = CardType.Monster,
                showCancel = true,
                cardUpgradeMaskData = unitOnlyFilter,
                forceExcludeCard = cardToPurge,
                titleKey = upgradeUnitTitleKey,
                cardUpgradeData = upgradeData
            });

            (screen as DeckScreen).AddDeckScreenCardChosenDelegate(returnedGrantResult =>
            {
                // Forwards the deck screen's grant result to the confirmation flow.
                screenSetupConfirmation(returnedGrantResult);
            });

            (screen as DeckScreen).AddDeckScreenCardStateChosenDelegate(returnedCardState =>
            {
                cardToUpgrade = returnedCardState;
            });
        }, RewardGrantedCallbackTiming.OnItemChosen);

        yield return new WaitUntil(() => !grantParams.screenManager.GetScreenActive(ScreenName.Deck));

        if (cardToUpgrade != null)
        {
            CardUpgradeState cardUpgradeState = new CardUpgradeState();
            cardUpgradeState.Setup(upgradeData, false);
            cardToUpgrade.Upgrade(cardUpgradeState, grantParams.saveManager, false);

            // The sacrificed card leaves the deck only after the upgrade has been applied.
            saveManager.RemoveCardFromDeck(cardToPurge);
            yield return CloseScreen(grantParams, cardToUpgrade);
        }
        else
        {
            synthesisScreen.ClearUnits();
            // Cancelling the upgrade pick clears the shown units and restarts from the sacrifice
            // choice; the sacrificed card is still in the deck.
            yield return DoSynthesisSelectionPurge(grantParams);
        }
    }

    private IEnumerator CloseScreen(GrantParams grantParams, CardState cardToUpgrade = null)
    {
        // Drops the grant callback so it can't be invoked through these params after the flow
        // ends.
        grantParams.rewardGrantedCallback = null;

        var synthesisScreen = (grantParams.screenManager.GetScreen(ScreenName.UnitSynthesis) as SynthesisScreen);

        if(cardToUpgrade != null)
        {
            yield return synthesisScreen.UpgradeUnit(cardToUpgrade);
        }

        yield return synthesisScreen.AnimateGoodsVisibility(true);

        // Clearing this lets GrantReward start a new flow.
        rewardCoroutine = null;
    }
}
