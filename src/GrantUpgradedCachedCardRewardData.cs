/*
 * Grants a new copy of the card state cached on the save manager by an event, carrying over its
 * modifiers, and then applies the configured upgrade to the new deck card. The card is found by
 * the cached state's asset name. LoadFromFile and GetCardData both refresh that name before
 * looking it up.
 */
using LansaLix.Logging;
using System;
using UnityEngine;

#nullable enable
public class GrantUpgradedCachedCardRewardData : GrantableRewardData, IGrantableDataFromFileLoadable, IFromFileLoadable
{
  [Header("GrantUpgradedCached CardReward")]
  [SerializeField]
  private CardUpgradeData cardUpgradeData;
  [SerializeField]
  [HideInInspector]
  private string? _cardDataName;
  [SerializeField]
  [HideInInspector]
  private CardData? _cardData;

  public CardData? GetLoadedCardData() => this._cardData;

  public CardUpgradeData GetCardUpgradeData() => this.cardUpgradeData;

  public override void GrantReward(GrantableRewardData.GrantParams grantParams)
  {
    // Refreshes the cached card name and data so the grant uses whatever card is cached at this
    // moment.
    this.LoadFromFile(grantParams.saveManager.GetAllGameData(), grantParams.saveManager);
    Log.Verbose(LogGroups.Gameplay, "Granted GrantUpgradedCached reward " + ((CardData) this.GetLoadedCardData()).GetAssetKey());
    // The new deck card takes its modifiers from the event-cached card state.
    CardState cardState = grantParams.saveManager.AddCardToDeck(this.GetLoadedCardData(), this.GetCardState(this.saveManager).GetCardStateModifiers(), true, false, false, false, true);
    CardUpgradeState cardUpgradeState = new CardUpgradeState();
    cardUpgradeState.Setup(this.cardUpgradeData, false);
    // The upgrade is applied to the card state returned by AddCardToDeck, not to the cached state.
    cardState.Upgrade(cardUpgradeState, grantParams.saveManager, true);
    if (grantParams.rewardGrantedCallback != null)
      grantParams.rewardGrantedCallback(new GrantResult(((CardData) this.GetLoadedCardData()).GetAssetKey(), "CardReward"));
    if (grantParams.interactionCompleteCallback == null)
      return;
    grantParams.interactionCompleteCallback();
  }

  public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
  {
    ((IGrantableDataFromFileLoadable) this).SetIdFromData();
    this._cardData = allGameData.FindCardDataByName(this._cardDataName);
    // Returns false when no card data matches the cached name.
    return (UnityEngine.Object) this._cardData != (UnityEngine.Object) null;
  }

  public void SetIdFromData() => this._cardDataName = this.GetCachedCardName(this.saveManager);

  /// <summary>
  /// Same lookup as LoadFromFile, but it uses the given save manager instead of the assigned one.
  /// </summary>
  public CardData? GetCardData(SaveManager saveManager)
  {
    this._cardDataName = this.GetCachedCardName(saveManager);
    this._cardData = saveManager.GetAllGameData().FindCardDataByName(this._cardDataName);
    return this._cardData;
  }

  public CardState GetCardState(SaveManager saveManager) => saveManager.GetEventCachedCardState();

  private string GetCachedCardName(SaveManager saveManager) => saveManager.GetEventCachedCardState().GetAssetName()!;
}
