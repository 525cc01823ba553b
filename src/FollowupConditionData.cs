/*
 * Serializable description of one condition: a condition type name plus generic int, string, card
 * and relic parameters, from which each condition class takes what it needs in Setup. Initialize
 * records the card's ID so that LoadFromFile can later replace paramCardData with the matching
 * card found in the loaded game data. A missing card makes the load report failure.
 */
using System;
using LansaLix.Logging;
using UnityEngine;

[Serializable]
public class FollowupConditionData : IFromFileLoadable
{
    [SerializeField]
    private string conditionName;
    public string ConditionName => conditionName;

    [SerializeField]
    private int paramInt;
    public int ParamInt => this.paramInt;

    [SerializeField]
    private int paramAdditionalInt;
    public int ParamAdditionalInt => this.paramAdditionalInt;

    [SerializeField]
	private string paramString;
    public string ParamString => this.paramString;

    [SerializeField]
    private RelicData paramRelicData;
    public CardData ParamCardData => this.paramCardData;

    [SerializeField]
    private CardData paramCardData;
    public RelicData ParamRelicData => this.paramRelicData;

    /// <summary>
    /// Filled by Initialize. When no card is set it stays null, and LoadFromFile then has nothing
    /// to resolve and succeeds.
    /// </summary>
    [SerializeField, HideInInspector]
    private string paramCardDataId;

    public void Initialize()
    {
        this.paramCardDataId = this.paramCardData?.GetID();
    }

    public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
    {
        if (string.IsNullOrEmpty(paramCardDataId))
        {
            return true;
        }

        var cardData = allGameData.FindCardData(paramCardDataId);
        if (cardData == null)
        {
            Log.Error(LogGroups.Save, "Failed to find card data with ID " + paramCardDataId + " while loading save file.");
            return false;
        }

        paramCardData = cardData;
        return true;
    }
}
