/*
 * Shows one upgrade tree: a title, a row of level nodes and a card preview of the selected level.
 * Set builds one preview card state per upgrade. RefreshDiscovered turns save data into a flag per
 * level, spawns the nodes and selects the highest discovered level. Hovering a node in
 * ApplyScreenInput selects that node's level. SetLevel shows the preview only for a level that
 * exists and is flagged.
 */
using I2.Loc;
using LansaLix;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI that displays a one or more card upgrades
/// </summary>
public class UpgradeTreeUI : MonoBehaviour, IDataView<CardUpgradeTreeData.UpgradeTree, CardData>
{
    [SerializeField] private TMP_Text titleLabel = null;
    [SerializeField] private LayoutGroup upgradeLevelNodeRoot = null;
    [SerializeField] private CardUI cardUI = null;
    [Space, SerializeField, LocalizedTextKey] private string undiscoveredTitleKey = null;

    /// <summary>
    /// Upgrades in tree order. Index i here matches index i in upgradedCardStates,
    /// discoveryStatuses and levelNodes.
    /// </summary>
    private List<CardUpgradeData> upgradeDatas = new List<CardUpgradeData>();
    private List<CardUI.StateParams> upgradedCardStates = new List<CardUI.StateParams>();
    private List<bool> discoveryStatuses = new List<bool>();
    private List<UpgradeLevelNode> levelNodes = new List<UpgradeLevelNode>();
    /// <summary>
    /// -1 means no level is selected, which gives no default selectable and a hidden card.
    /// </summary>
    private int currentLevel = -1;

    public IGameUIComponent GetDefaultGameUISelectable()
    {
        return levelNodes.GetValueOrDefault(currentLevel)?.Button;
    }

    #region IDataView
    public void Set(CardUpgradeTreeData.UpgradeTree upgradeTree, CardData cardData, int index)
    {
        gameObject.SetActive(true);
        TextMeshProHelper.SetLocKey(titleLabel, upgradeTree.GetFirstUpgrade()?.GetUpgradeTitleKey());

        upgradedCardStates.Clear();

        upgradeDatas = upgradeTree.GetCardUpgrades();

        foreach (var upgradeData in upgradeDatas)
        {
            // Each preview applies only its own upgrade to a fresh state of the base card, without
            // the earlier levels.
            CardUpgradeState state = new CardUpgradeState();
            state.Setup(upgradeData, false);

            CardState cardState = new CardState();
            cardState.Setup(cardData);
            cardState.Upgrade(state, null, true);

            upgradedCardStates.Add(new CardUI.StateParams
            {
                cardState = cardState,
                uiState = CardUI.CardUIState.Screen
            });
        }
    }

    public bool RefreshDiscovered(MetagameSaveData metagameSave)
    {
        discoveryStatuses.Clear();
        bool anyDiscovered = false;

        int newLevel = -1;

        // Walks from the last upgrade back to the first, so a level counts as reached when it or
        // any later level is discovered. Example: three upgrades with only index 1 discovered give
        // the flags true, true, false and level 1.
        for (int i = upgradeDatas.Count - 1; i >= 0; i--)
        {
            bool thisDiscovered = metagameSave.HasDiscoveredChampionUpgrade(upgradeDatas[i]);
            anyDiscovered |= thisDiscovered;

            discoveryStatuses.Insert(0, anyDiscovered);

            if (anyDiscovered)
            {
                // Because i falls, this keeps the first index reached, which is the highest
                // discovered one.
                newLevel = Mathf.Max(newLevel, i);
            }
        }

        levelNodes = GameObjectUtil.PopulateViewList<bool, UpgradeLevelNode>(upgradeLevelNodeRoot, discoveryStatuses);

        SetLevel(newLevel);

        // With nothing discovered, the undiscovered key replaces the title set in Set.
        if(!anyDiscovered)
        {
            TextMeshProHelper.SetLocKey(titleLabel, undiscoveredTitleKey);
        }

        return newLevel > -1;
    }

    public void Clear()
    {
        gameObject.SetActive(false);
    }

    public bool ApplyScreenInput(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        if (InputManager.Controls.PointerEnter.Equals(triggeredMappingID))
        {
            for (int i = 0; i < levelNodes.Count; i++)
            {
                UpgradeLevelNode levelNode = levelNodes[i];

                if (levelNode.WasTriggered(triggeredUI))
                {
                    SetLevel(i);
                    return true;
                }
            }
        }

        return false;
    }

    private void SetLevel(int level)
    {
        currentLevel = level;

        for (int i = 0; i < levelNodes.Count; i++)
        {
            levelNodes[i].SetSelected(i == level);
        }

        // Level -1 or an undiscovered level hides the card.
        bool hasLevel = upgradedCardStates.HasIndex(level) && discoveryStatuses.GetValueOrDefault(level);

        cardUI.SetCardVisibleAndInteractable(hasLevel);

        if (hasLevel)
        {
            cardUI.ApplyStateToUI(upgradedCardStates[level]);
        }
    }

    #endregion
}
