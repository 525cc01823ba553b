/*
 * Base for rewards that can be given to the player. Subclasses implement GrantReward and report
 * back through the callbacks in GrantParams. The defaults make a reward instant, grantable and
 * unskippable, and it gathers itself as its own reward. DoUIScreenConfirmationFlow wraps a choice
 * made on a screen: it opens the screen, lets the subclass set it up with a confirmation delegate,
 * and times the granted, skipped and complete callbacks around that choice and the screen's
 * completion. ShouldOpenDeckScreen derives a deck screen mode from a relic's effects.
 */
using JetBrains.Annotations;
using LansaLix.Logging;
using System;
using System.Collections.Generic;
using UnityEngine;

#nullable enable
public abstract class GrantableRewardData : RewardData
{
  /// <summary>
  /// Runtime-only and set through SetSaveManager; subclasses read it to compute display values.
  /// </summary>
  [NonSerialized]
  public SaveManager saveManager;
  protected const float CostMultiple = 5f;
  public bool CanBeSkippedOverride;
  public bool ForceContentUnlocked;
  [SerializeField]
  private bool _isServiceMerchantReward;
  [SerializeField]
  [Range(0, 2)]
  private int _merchantServiceIndex;

  public abstract void GrantReward(GrantableRewardData.GrantParams grantParams);

  public void SetSaveManager(SaveManager saveManager) => this.saveManager = saveManager;

  public virtual GrantableRewardData.InteractionType interactionType => GrantableRewardData.InteractionType.Instant;

  /// <summary>
  /// Draft and Targeted both count as needing player input.
  /// </summary>
  public bool RequiresPlayerInput => this.interactionType != GrantableRewardData.InteractionType.Instant;

  public virtual bool CanBeGranted(SaveManager saveManager) => true;

  public virtual bool IsContentUnlocked(SaveManager saveManager, bool skipClassUnlockedCheck = false) => true;

  public virtual bool CanBeSkipped => false;

  public virtual int NumUses => 0;

  public virtual int GetGoldForSkipping(BalanceData.GoldForSkippingRewardsData data) => 0;

  public virtual bool UnobtainableAfterShown => false;

  [CanBeNull]
  public virtual string NoEffectDescription => (string) null;

  public virtual bool WillHaveEffect(SaveManager saveManager) => true;

  public override void GatherGrantableRewards(
    ICollection<GrantableRewardData> rewardsList,
    SaveManager saveManager,
    PregeneratedRewardID pregenId,
    ICollection<GrantableRewardData> excludeList = null,
    bool fromReroll = false)
  {
    // A plain grantable reward gathers itself and ignores the exclude list and the reroll flag.
    rewardsList.Add((GrantableRewardData) this);
  }

  public override void GatherAllPossibleRewards(ICollection<GrantableRewardData> rewardsList) => rewardsList.Add((GrantableRewardData) this);

  public virtual string GetPoolDataID() => (string) null;

  public virtual void SetDataFromPool<T>(T poolData, Sprite poolSprite) where T : GameData
  {
  }

  public bool IsSerivceMerchantReward => this._isServiceMerchantReward;

  public int MerchantServiceIndex => this._merchantServiceIndex;

  public virtual void MarkDiscoveredWhenVisible(MetagameSaveData metagameSave)
  {
  }

  public virtual FloatingRewardUI.Data GetFloatingReward() => (FloatingRewardUI.Data) null;

  /// <summary>
  /// Card upgrade takes priority over the duplicator, and the duplicator over purge-to-exhaust, so
  /// a relic with both an upgrade and a duplicator effect opens ApplyUpgrade. A relic with none of
  /// these returns false and leaves the mode at Deck.
  /// </summary>
  protected bool ShouldOpenDeckScreen(RelicData relicData, out DeckScreen.Mode deckScreenMode)
  {
    deckScreenMode = DeckScreen.Mode.Deck;
    RelicEffectData firstRelicEffectData1 = relicData.GetFirstRelicEffectData<RelicEffectCardUpgrade>();
    RelicEffectData firstRelicEffectData2 = relicData.GetFirstRelicEffectData<RelicEffectCardDuplicator>();
    RelicEffectData firstRelicEffectData3 = relicData.GetFirstRelicEffectData<RelicEffectPurgeToExhaustUpgrade>();
    if (firstRelicEffectData1 != null)
      deckScreenMode = DeckScreen.Mode.ApplyUpgrade;
    else if (firstRelicEffectData2 != null)
      deckScreenMode = DeckScreen.Mode.CardDuplication;
    else if (firstRelicEffectData3 != null)
      deckScreenMode = DeckScreen.Mode.PurgeToExhaust;
    return deckScreenMode != DeckScreen.Mode.Deck;
  }

  protected void DoUIScreenConfirmationFlow(
    ScreenName screenName,
    GrantableRewardData.GrantParams grantParams,
    Action<IScreen, GrantableRewardData.ScreenSetupConfirmationDelegate> screenSetup,
    GrantableRewardData.RewardGrantedCallbackTiming rewardOnClose = GrantableRewardData.RewardGrantedCallbackTiming.OnItemChosen)
  {
    // Both nested callbacks capture grantResult and continuing, which carry the choice from the
    // setup confirmation through to screen completion.
    GrantResult grantResult = new GrantResult();
    bool continuing = false;
    grantParams.screenManager.SetScreenActive(screenName, true, (ScreenManager.ScreenActiveCallback) (screen =>
    {
      // With OnScreenActivated timing, the granted callback fires before any choice is made, with
      // a default, empty result.
      if (rewardOnClose == GrantableRewardData.RewardGrantedCallbackTiming.OnScreenActivated && grantParams.rewardGrantedCallback != null)
        grantParams.rewardGrantedCallback(grantResult);
      screenSetup(screen, (GrantableRewardData.ScreenSetupConfirmationDelegate) (returnedGrantResult =>
      {
        grantResult = returnedGrantResult;
        continuing = true;
        // With OnItemChosen timing, an empty result never fires the granted callback.
        if (rewardOnClose == GrantableRewardData.RewardGrantedCallbackTiming.OnItemChosen && !grantResult.IsEmpty && grantParams.rewardGrantedCallback != null)
          grantParams.rewardGrantedCallback(grantResult);
      }));
      // The completion handler is registered inside the activation callback, so it only exists
      // once the screen is active.
      grantParams.screenManager.OnScreenCompleted(screenName, (ScreenManager.ScreenActiveCallback) (_ =>
      {
        if (rewardOnClose == GrantableRewardData.RewardGrantedCallbackTiming.OnScreenDeactivated && grantParams.rewardGrantedCallback != null)
          grantParams.rewardGrantedCallback(grantResult);
        // A skip is reported only when the screen confirmed an empty result; closing without
        // confirming reports neither a grant nor a skip, but interactionCompleteCallback still
        // fires.
        if (continuing && grantResult.IsEmpty && grantParams.rewardSkippedCallback != null)
          grantParams.rewardSkippedCallback();
        if (grantParams.interactionCompleteCallback == null)
          return;
        grantParams.interactionCompleteCallback();
      }));
    }));
  }

  public enum InteractionType
  {
    Instant,
    Draft,
    Targeted,
  }

  public enum Source
  {
    None,
    Map,
    Event,
    Battle,
    Merchant,
  }

  /// <summary>
  /// The subclass's screen calls this with the chosen result; an empty result stands for nothing
  /// chosen.
  /// </summary>
  protected delegate void ScreenSetupConfirmationDelegate(GrantResult returnedGrantResult);

  protected enum RewardGrantedCallbackTiming
  {
    None,
    OnItemChosen,
    OnScreenActivated,
    OnScreenDeactivated,
  }

  public struct GrantParams
  {
    public SaveManager saveManager;
    public PlayerManager playerManager;
    public ScreenManager screenManager;
    [CanBeNull]
    public Action<GrantResult>? rewardGrantedCallback;
    [CanBeNull]
    public Action? rewardSkippedCallback;
    [CanBeNull]
    public Action? interactionCompleteCallback;
    public GrantableRewardData.Source source;
    public int displayedCost;
    public bool prepaid;
    /// <summary>
    /// May be null; subclasses check it before spending uses or claiming.
    /// </summary>
    public RewardState correspondingReward;
    public PregeneratedRewardID pregenRewardId;
  }
}
