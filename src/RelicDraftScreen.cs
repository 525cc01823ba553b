/*
 * Runs the screen where the player drafts one relic from a list of collectable relics. Setup
 * stores the options, title, skip flag and an optional callback, then tries to initialize.
 * Initialization needs the save manager, the injected status effect manager and a non-empty option
 * list. Drafting a card plays a sound, remembers that card and fires the callback once.
 * GrantRelicAndClose then adds the relic to the save, records analytics and spawns the floating
 * reward with Close as its callback. Skipping fires the callback with null instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix.Analytics;
using LansaLix.Logging;
using TMPro;
using UnityEngine;

public sealed class RelicDraftScreen : DraftScreenBase {
    [SerializeField, Space]
    private TMP_Text             instructionsLabel;
    [SerializeField, LocalizedTextKey] private string normalRelicDraftInstructionsKey;
    [SerializeField, LocalizedTextKey] private string bossRelicDraftInstructionsKey;

    private List<CollectableRelicData> relicDataOptions;

    private Action<RelicData> relicChosenCallback;
    private RelicInfoUI       chosenRelicUI;

    private StatusEffectManager statusEffectManager;

    public void Setup(List<CollectableRelicData> relicDataOptions, 
        string title, bool canSkip, Action<RelicData> setRelicChosenCallback = null) {
        this.relicDataOptions = relicDataOptions;
        relicChosenCallback   = setRelicChosenCallback;
        this.canSkip          = canSkip;

        headerLabel.OrNull()?.SetTextSafe(title, true);

        TryInitialize(true);
    }

    protected override bool CanInitialize() {
        // statusEffectManager only arrives through NewProviderAvailable, so initialization also
        // depends on that injection.
        return base.CanInitialize() && saveManager != null && statusEffectManager != null && !relicDataOptions.IsNullOrEmpty();
    }

    protected override void Initialize() {
        base.Initialize();
        Log.Verbose(LogGroups.Gameplay, "Running RelicChoiceScreenUI.Initialize");

        chosenRelicUI  = null;

        // If any option is boss-given, the boss instructions are shown for the whole draft.
        bool bIsBossBlessingChoice = relicDataOptions.Any(data => data.IsBossGivenRelic());
        instructionsLabel.OrNull()?.SetLocKey(bIsBossBlessingChoice ? bossRelicDraftInstructionsKey : normalRelicDraftInstructionsKey);

        itemLayout.EnableLayoutGroup();
        List<RelicInfoUI> uis = itemLayout.PopulateViewList<CollectableRelicData, RelicInfoUI>(relicDataOptions);

        foreach (RelicInfoUI relicInfoUI in uis) {
            // Send the status effect manager to this card so it can set it up
            relicInfoUI.SetStatusEffectManager(statusEffectManager);

            // Every offered relic is marked discovered as soon as the screen builds, whether or
            // not it is picked.
            saveManager.GetMetagameSave().MarkRelicDiscovered(relicInfoUI.relicData);
            relicInfoUI.tooltipsEnabled = true;
            relicInfoUI.SetRevealed(false);
        }

        // Only cards left active after population become draftable items.
        FinishSetup(uis.Where(ui => ui.gameObject.activeSelf).ToList<IDraftableUI>());
    }

    protected override void ApplyDraft(IDraftableUI draftedItem) {
        if (draftedItem is RelicInfoUI relicInfoUI) {
            soundManager.PlaySfx("Collect_Blessing");

            this.chosenRelicUI = relicInfoUI;

            // The callback is cleared after one call, so a later skip cannot invoke it again.
            if (relicChosenCallback != null) {
                relicChosenCallback(relicInfoUI.relicData);
                relicChosenCallback = null;
            }
        }
    }

    public void GrantRelicAndClose() {
        // With no drafted relic, the screen closes without granting anything.
        if (this.chosenRelicUI?.relicData != null) {
            RelicData relicData = this.chosenRelicUI.relicData;
            Log.Verbose(LogGroups.Gameplay, "Granted reward relic " + relicData.GetAssetKey());
            saveManager.AddRelic(relicData);

            AnalyticsTrackBlessingPick(relicData);
            CreateFloatingReward(chosenRelicUI, Close);
        } else {
            Close();
        }
    }

    protected override void CreateFloatingReward(IDraftableUI draftedItem, Action callback = null) {
        floatingRewardManager.CreateFloatingRewardFromObject(new FloatingRewardUI.Data() {
            type = RewardType.Relic,

        }, (draftedItem as RelicInfoUI).IconRoot.gameObject, callback);

        SpawnSelectVFX((draftedItem as RelicInfoUI).IconRoot, floatingRewardManager.transform);
    }

    //---- Analytics
    private void AnalyticsTrackBlessingPick(RelicData relicChosen) {
        // A null relic comes from SkipDraft and is reported as "None".
        string sChosenName = relicChosen != null ? relicChosen.name : "None";

        if (saveManager == null) {
            Log.Warning(LogGroups.Analytics, $"AnalyticsTrackBlessingPick: relicChosen [{sChosenName}] not tracked because saveManager is null");
            return;
        }

        AnalyticsProps props = saveManager.CreateCommonAnalyticsProps();
        props["BlessingChosen"] = new AnalyticsValueString(sChosenName);

        if (draftItems != null) {
            // Offered items are reported as Blessing1, Blessing2 and so on, in draft order. Items
            // without relic data are reported as "Unknown".
            for (int i = 0; i < draftItems.Count; ++i) {
                string name = (draftItems[i] as RelicInfoUI)?.relicData?.name;
                props.Add($"Blessing{i + 1}", new AnalyticsValueString(name ?? "Unknown"));
            }
        }

        Analytics.Track("BlessingPick", props);
    }

    protected override int GetGoldForSkipping(BalanceData.GoldForSkippingRewardsData data) {
        return data.blessingDraft;
    }

    protected override void SkipDraft() {
        base.SkipDraft();
        relicChosenCallback?.Invoke(null);
        relicChosenCallback = null;
        AnalyticsTrackBlessingPick(null);
    }

    public override void Close() {
        base.Close();
        chosenRelicUI  = null;
        relicChosenCallback = null;
        // Setup keeps the caller's list by reference, so this empties that list too.
        relicDataOptions?.Clear();
    }

    public override ScreenName GetScreenName() {
        return ScreenName.RelicChoice;
    }

    public override void NewProviderAvailable(IProvider newProvider) {
        base.NewProviderAvailable(newProvider);
        // Supplies statusEffectManager, which CanInitialize requires.
        DepInjector.MapProvider(newProvider, ref statusEffectManager);
    }

    public override void ProviderRemoved(IProvider removeProvider) {
        base.ProviderRemoved(removeProvider);
        DepInjector.UnmapProvider(removeProvider, ref statusEffectManager);
    }

    public override void SetScreenActive(bool active) {
        base.SetScreenActive(active);

        if (!active) {
            relicDataOptions?.Clear();
        }
    }
}
