/*
 * Relic reward that is applied through the deck screen. Granting first asks ShouldOpenDeckScreen
 * for a deck screen mode, and if the relic's effects give none it logs an error and returns
 * without calling either callback. Otherwise the confirmation flow opens the deck screen in that
 * mode, and choosing a card confirms with the relic's asset key, firing the granted callback when
 * the item is chosen. The reward is hidden from the compendium and can always be granted.
 */
using LansaLix.Logging;

public sealed class DeckModifierRewardData : RelicRewardData
{
    public override bool IsCompendiumAccesible => false;
    
    public override bool CanBeGranted(SaveManager saveManager)
    {
        return true;
    }

    public override void GrantReward(GrantParams grantParams)
    {
        DeckScreen.Mode deckScreenMode;
        if (!ShouldOpenDeckScreen(GetRelicData(), out deckScreenMode))
        {
            Log.Error(LogGroups.Gameplay, "Cannot grant DeckModifierRewardData for RelicData: {0} because its RelicEffects don't modify the deck", GetRelicData());
            return;
        }

        DoUIScreenConfirmationFlow(
            screenName: ScreenName.Deck,
            grantParams: grantParams,
            screenSetup: (screen, screenSetupConfirmation) =>
                {
                    var deckscreen = screen as DeckScreen;
                    deckscreen.Setup(new DeckScreen.Params
                    {
                        mode = deckScreenMode,
                        relicData = GetRelicData(),
                        showCancel = grantParams.source != Source.Event || _showCancelOverride,
                        rewardSource = grantParams.source,
                        confirmCost = grantParams.displayedCost,
                        sourceRewardState = grantParams.correspondingReward
                    });

                    deckscreen.AddDeckScreenCardChosenDelegate((result) =>
                    {
                        screenSetupConfirmation(new GrantResult(GetRelicData().GetAssetKey(), "DeckModifier"));
                    } );
                },
            rewardOnClose: RewardGrantedCallbackTiming.OnItemChosen
        );
    }
}
