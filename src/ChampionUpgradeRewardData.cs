/*
 * Reward that opens the champion upgrade screen for the champion card in the player's deck.
 * Granting queues a full-screen loading task for the screen's assets. When that task finishes, the
 * UI confirmation flow opens ChampionUpgradeScreen with the champion's upgrade tree and passes
 * back the GrantResult the screen returns, timing the granted callback to when an item is chosen.
 * The tree is found from the champion card's spawn character by asking each class in the balance
 * data for a matching tree. ApplyStartingUpgradesFromPoolToChampion applies that tree's FTUE
 * starting upgrade directly, with no screen.
 */
using LansaLix;
using LansaLix.Loading;
using System;
using UnityEngine;

public sealed class ChampionUpgradeRewardData : GrantableRewardData
{
    [Serializable]
    public struct UpgradeUnitMapping
    {
        public CharacterData character;
        public ClassData characterClass;
    }

    public override InteractionType interactionType { get { return InteractionType.Draft; } }

    public override void GrantReward(GrantParams grantParams)
    {
        // setup the screen
        LoadingScreen.AddTask(new LoadChampionUpgradeAssets(
            screenStyle: LoadingScreen.DisplayStyle.FullScreen,
            doneCallback: () =>
            {
                DoUIScreenConfirmationFlow(
                    screenName: ScreenName.ChampionUpgrade,
                    grantParams: grantParams,
                    screenSetup: (screen, screenSetupConfirmation) =>
                    {
                        var championUpgradeScreen = screen as ChampionUpgradeScreen;
                        // The screen's callback forwards its GrantResult unchanged as the
                        // confirmation, which completes the flow.
                        championUpgradeScreen.Setup(GetUpgradeTree(saveManager) , grantParams.source,
                            (GrantResult returnedGrantResult ) =>
                            {
                                screenSetupConfirmation(returnedGrantResult);
                            }
                        );
                    },
                    rewardOnClose: RewardGrantedCallbackTiming.OnItemChosen);
            }
        ));
    }

    CardState GetChampionCard(SaveManager saveManager)
    {
        // Takes the first deck card that reports itself as a champion card; when there is none,
        // callers receive null and check for it.
        return saveManager.GetDeckState().Find((cs) => { return cs.IsChampionCard(); });
    }

    public void ApplyStartingUpgradesFromPoolToChampion(SaveManager saveManager)
    {
        CardState championCardState = GetChampionCard(saveManager);
        CardUpgradeTreeData tree = GetUpgradeTree(saveManager);

        // Without a champion in the deck, or when no class has a tree for it, the deck is left
        // unchanged.
        if(championCardState!=null && tree != null)
        {
            CardUpgradeData ftueUpgrade = tree.GetFtueStartingUpgrade();
            if(ftueUpgrade != null)
            {
                CardUpgradeState cardUpgrade = new CardUpgradeState();
                cardUpgrade.Setup(ftueUpgrade);
                championCardState.Upgrade(cardUpgrade, saveManager, false);
            }
        }
    }
    
    CardUpgradeTreeData GetUpgradeTree( SaveManager saveManager)
    {
        return GetUpgradeTree(GetChampionData(saveManager), saveManager.GetBalanceData());
    }

    public static CardUpgradeTreeData GetUpgradeTree(CharacterData championData, BalanceData balanceData)
    {
        if (championData != null)
        {
            // Classes are checked in the order the balance data returns them, and the first tree
            // found is used.
            var classes = balanceData.GetClassDatas();
            foreach (var characterClass in classes)
            {
                CardUpgradeTreeData upgradeTreeData = characterClass.FindUpgradeTreeForChampion(championData);
                if (upgradeTreeData != null)
                {
                    return upgradeTreeData;
                }
            }
        }
        // Reached when there is no champion or when no class has a tree for it.
        return null;
    }


    CharacterData GetChampionData(SaveManager saveManager)
    {
        CardState champion = GetChampionCard(saveManager);
        if(champion != null)
            return champion.GetSpawnCharacterData();

        return null;
    }
}
