/*
 * Replaces every copy of one card in the deck with the same number of copies of another card. Both
 * cards are serialized as references together with hidden ids. LoadFromFile restores both
 * references and succeeds only when both ids resolve, and SetIdFromData writes both ids back.
 */
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

[System.Serializable]
public class ConvertCardRewardData : GrantableRewardData, IGrantableDataFromFileLoadable
{
    [Header("Card Data")]
    [SerializeField] CardData inputCardData;
    [SerializeField] CardData outputCardData;
    [SerializeField, HideInInspector] string inputCardDataId;
    [SerializeField, HideInInspector] string outputCardDataId;

    public CardData GetOutputCardData()
    {
        return outputCardData;
    }

    public override void GrantReward(GrantParams grantParams)
    {
        Log.Verbose(LogGroups.Gameplay, "Granted convert card reward " + outputCardData.GetAssetKey());

        // The count must be read before the removal below. Example: two copies of the input card
        // yield two copies of the output card; with zero copies nothing is added, but both
        // callbacks still fire.
        var removedCardCount = grantParams.saveManager.GetCardCount(inputCardData.GetAssetKey());
        // careful that id is attribute on CardData NOT on card copies
        grantParams.saveManager.RemoveMatchingCardsFromDeck(inputCardData.GetID());
        for(var i = 0; i < removedCardCount; i++)
        {
            grantParams.saveManager.AddCardToDeck(outputCardData, null);
        }
        
        grantParams.rewardGrantedCallback?.Invoke(new GrantResult(outputCardData.GetAssetKey(), "ConvertCardReward"));
        grantParams.interactionCompleteCallback?.Invoke();
    }

    public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
    {
        inputCardData = allGameData.FindCardData(inputCardDataId);
        outputCardData = allGameData.FindCardData(outputCardDataId);
        return inputCardData != null && outputCardData != null;
    }
    public void SetIdFromData()
    {
        inputCardDataId = inputCardData.GetID();
        outputCardDataId = outputCardData.GetID();
    }
}
