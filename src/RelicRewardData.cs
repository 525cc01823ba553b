/*
 * Grants one specific relic, set in the asset or filled in from a pool, and derives its prices and
 * skip gold from it. Relics that need a deck target open the deck screen and are added to the save
 * only once a card is chosen; others are added at once and both callbacks fire. The relic is also
 * persisted by id: SetIdFromData records it and LoadFromFile resolves it from game data again.
 */
using LansaLix.Logging;
using UnityEngine;
using Object = UnityEngine.Object;

public class RelicRewardData : GrantableRewardData, IGrantableDataFromFileLoadable
{
    [Header("Relic Reward Data")]
    [SerializeField] private CollectableRelicData _relicData;
    [SerializeField, HideInInspector] 
    private string _relicDataId;

    public virtual RelicData GetRelicData()
    {
        return _relicData;
    }

    public override InteractionType interactionType
    {
        get
        {
            // Needing a deck target makes this a targeted interaction; otherwise it is granted
            // instantly.
            if (ShouldOpenDeckScreen(GetRelicData(), out var _))
            {
                return InteractionType.Targeted;
            }

            return InteractionType.Instant;
        }
    }

    public virtual bool IsCompendiumAccesible => true;

    public override string GetPoolDataID()
    {
        // An empty string when there is no relic data.
        return GetRelicData()?.GetID() ?? string.Empty;
    }

    public override bool CanBeSkipped => true;

    public override int GetGoldForSkipping(BalanceData.GoldForSkippingRewardsData data)
    {
        return data.individualBlessing;
    }

    public override bool UnobtainableAfterShown => true;

    public override bool IsContentUnlocked(SaveManager saveManager, bool skipClassUnlockedCheck = false)
    {
        return saveManager.IsUnlocked(GetRelicData() as CollectableRelicData, skipClassUnlockedCheck);
    }

    public override void SetDataFromPool<T>(T poolData, Sprite poolSprite)
    {
        // the RelicPool can only have RelicData, so we cast it
        _relicData = (poolData as CollectableRelicData);
    }

    public virtual bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
    {
        _relicData = allGameData.FindCollectableRelicData(_relicDataId);

        // False when the stored id matches no relic in game data, which also leaves the relic data
        // null.
        return _relicData != null;
    }

    public virtual void SetIdFromData()
    {
        _relicDataId = _relicData.GetID();
    }

    public virtual RewardType DraftCostType => RewardType.Relic;
    
    public override int[] Costs
    {
        get
        {
            // try to use the cost range for this reward item
            var goldRange = saveManager.GetBalanceData().GetDraftCost(DraftCostType, (GetRelicData() as IHasRarity).GetRarity(), MerchantData.Currency.Gold);
            if (goldRange != BalanceData.DraftCostNotFound)
            {
                var gold = RandomManager.Range(goldRange.x, goldRange.y + 1, RngId.Rewards);
                // round to 5s
                gold = Mathf.FloorToInt(Mathf.Round(gold / 5.0f) * 5.0f);
                return new[] { gold };
            }
           
            // With no range configured for this type and rarity, the serialized costs are used.
            return base.Costs;
        }
    }
    
    public override int Crystals
    {
        get
        {
            // try to use the cost range for this reward item
            var crystalRange = saveManager.GetBalanceData().GetDraftCost(DraftCostType, (GetRelicData() as IHasRarity).GetRarity(), MerchantData.Currency.Crystals);
            if (crystalRange != BalanceData.DraftCostNotFound)
            {
                // Same lookup in crystals, without rounding, and again a fresh draw on every read.
                return RandomManager.Range(crystalRange.x, crystalRange.y + 1, RngId.Rewards);
            }
            
            return base.Crystals;
        }
    }

    // ============================== Prepayment ============================== //
    public override void PregenerateRelicRewards(IRewardGiver giver, RewardState.Location location, SaveManager saveManager, bool fromReroll = false)
    {
        // Records only this one relic at the location.
        saveManager.AddPregeneratedRelicReward(giver, location, GetRelicData());
    }

    public override void GrantReward(GrantParams grantParams)
    {
        Log.Verbose(LogGroups.Gameplay, "Granted relic reward " + GetRelicData().GetAssetKey());

        var relicData = GetRelicData();
        
        if (ShouldOpenDeckScreen(relicData, out var deckScreenMode))
        {
            DoUIScreenConfirmationFlow(ScreenName.Deck,
                grantParams,
                (screen, screenSetupConfirmation) =>
                {
                    var deckScreen = screen as DeckScreen;
                    (screen as DeckScreen).Setup(new DeckScreen.Params
                    {
                        mode = deckScreenMode,
                        relicData = relicData,
                        showCancel = grantParams.source != Source.Event || _showCancelOverride,
                        rewardSource = grantParams.source,
                        prepaid = grantParams.prepaid,
                        confirmCost = interactionType != InteractionType.Draft ? grantParams.displayedCost : 0,
                        sourceRewardState = grantParams.correspondingReward
                    });

                    // The relic is added only when the deck screen reports a chosen card, through
                    // OnDeckScreenCardChosen.
                    deckScreen.AddDeckScreenCardChosenDelegate(returnGrantedResult =>
                    {
                        OnDeckScreenCardChosen(grantParams, screenSetupConfirmation, relicData, returnGrantedResult);
                    });
                },
                RewardGrantedCallbackTiming.OnItemChosen);
        }
        else
        {
            OnGrantRewardNoDeckScreen(grantParams, relicData);
        }
    }

    protected virtual void OnDeckScreenCardChosen(GrantParams grantParams, ScreenSetupConfirmationDelegate screenSetupConfirmation, RelicData relicData, GrantResult returnGrantedResult)
    {
        // Adds the relic first, then passes the deck screen's result on to confirm the grant.
        grantParams.saveManager.AddRelic(relicData);
        screenSetupConfirmation(returnGrantedResult);
    }
    
    protected virtual void OnGrantRewardNoDeckScreen(GrantParams grantParams, RelicData relicData)
    {
        // Adds the relic, then reports the result and ends the interaction; either callback may be
        // null.
        grantParams.saveManager.AddRelic(relicData);
        grantParams.rewardGrantedCallback?.Invoke(new GrantResult(GetRelicData().GetAssetKey(), "Blessing"));
        grantParams.interactionCompleteCallback?.Invoke();
    }

    public override string GetFallbackRewardTitle()
    {
        // Used by RewardTitle when the title key has no translation.
        return GetRelicData().GetName();
    }

    public override Sprite GetFallbackRewardSprite()
    {
        // Used by RewardSprite when no sprite is set.
        return GetRelicData().GetIcon();
    }

    public override FloatingRewardUI.Data GetFloatingReward()
    {
        return new FloatingRewardUI.Data
        {
            type = RewardType.Relic,
            count = 1,
            sprite = RewardSprite
        };
    }

    public override void MarkDiscoveredWhenVisible(MetagameSaveData metagameSave)
    {
        metagameSave.MarkRelicDiscovered(_relicData);
    }

    public void SetRelicData(CollectableRelicData relicData)
    {
        this._relicData = relicData;
    }
}
