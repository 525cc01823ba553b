/*
 * Grants a card purge by opening the deck screen in purge mode, with NumUses equal to numPurges (0
 * to 10), and each chosen card consumes one use of the corresponding reward before the reward is
 * claimed. Subclasses can react to the chosen card through PurgeTargetChosen or change the screen
 * setup through GetDeckScreenParams.
 */
using LansaLix;
using UnityEngine;

public class PurgeRewardData : GrantableRewardData
{
    [Header("Purge Reward Data")]
    [SerializeField, Range(0, 10)]
    protected int numPurges = 1;
    [SerializeField]
    protected bool isCompulsory;
    [SerializeField]
    protected CardUpgradeMaskData cardUpgradeMaskData;
    
    public override InteractionType interactionType
    {
        get { return InteractionType.Targeted; }
    }

    public override int NumUses
    {
        get
        {
            return numPurges;
        }
    }

    public override void GrantReward(GrantParams grantParams)
    {
        // The chosen-card delegate only forwards the grant result to the confirmation flow; the
        // card-state delegate decrements remaining uses even when no card state comes back, calls
        // PurgeTargetChosen only for a real card, then claims the reward.
        DoUIScreenConfirmationFlow(ScreenName.Deck, grantParams, delegate(IScreen screen, ScreenSetupConfirmationDelegate screenSetupConfirmation)
        {
            (screen as DeckScreen).Setup(GetDeckScreenParams(grantParams));
            (screen as DeckScreen).AddDeckScreenCardChosenDelegate((DeckScreen.CardChosenDelegate) delegate(GrantResult returnedGrantResult)
            {
                screenSetupConfirmation(returnedGrantResult);
            });
            (screen as DeckScreen).AddDeckScreenCardStateChosenDelegate((DeckScreen.CardStateChosenDelegate) delegate(CardState returnCardState)
            {
                grantParams.correspondingReward.RemainingUses--;
                if (returnCardState != null)
                {
                    PurgeTargetChosen(returnCardState);
                }
                grantParams.correspondingReward.ClaimReward(false);
            });
        }, RewardGrantedCallbackTiming.OnItemChosen);
    }

    protected virtual DeckScreen.Params GetDeckScreenParams(GrantParams grantParams)
    {
        // Cancel shows only for a non-compulsory purge that is either not from an event or has the
        // cancel override; a compulsory purge never shows it. Remaining uses are read at setup
        // time.
        return new DeckScreen.Params()
        {
            mode = DeckScreen.Mode.Purge,
            showCancel = !isCompulsory && (grantParams.source != Source.Event || _showCancelOverride),
            rewardSource = grantParams.source,
            confirmCost = grantParams.displayedCost,
            goldForSkip = grantParams.saveManager.GetBalanceData().GetGoldForSkippingRewards().purge,
            cardUpgradeMaskData = cardUpgradeMaskData,
            totalUses = grantParams.correspondingReward.TotalUses,
            remainingUses = grantParams.correspondingReward.RemainingUses,
            sourceRewardState = grantParams.correspondingReward
        };
    }

    /// <summary>
    /// Empty hook, called once per chosen card after the use count drops.
    /// </summary>
    protected virtual void PurgeTargetChosen(CardState chosenCard)
    {
    }
}
