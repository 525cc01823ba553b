/*
 * Builds the Hellforged checklist page from balance and save data, then routes checklist changes
 * to its views and plays their animations. Initialize fills a clan section for the class that
 * requires DLC.Hellforged, plus four layouts. These show combo victories of each other class with
 * that class, Hellforged card masteries, divine victories for ordered class pairs, and divine
 * masteries. ApplyChanges and AnimateChangesCoroutine walk the view lists that Initialize stores,
 * so Initialize must run first. Animations play in page order, one view after another.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

/// <summary> Checklist page for connecting clan champions to the Hellforged campaign. </summary>
public class HellforgedChecklistPage : ChecklistPage
{
    [SerializeField] private ClanChecklistSection clanChecklistSection;
    [SerializeField] private LayoutGroup additionalSubclanVictoryLayout;
    [SerializeField] private LayoutGroup additionalCardMasteryLayout;
    [SerializeField] private LayoutGroup divineVictoryLayout;
    [SerializeField] private LayoutGroup divineMasteryLayout;
    private List<SubclanVictoryItem> additionalSubclanVictoryItems;
    private List<ClassCardMasteryMeterUI> additionalCardMasteryMeters;
    private List<SubclanVictoryItem> divineVictoryItems;
    private List<DivineCardMasteryMeter> divineCardMasteryMeters;

    public override IGameUIComponent GetDefaultGameUISelectable()
    {
        return clanChecklistSection?.GetDefaultGameUISelectable();
    }

    public override void Initialize(SaveManager saveManager)
    {
        MetagameSaveData metagameSaveData = saveManager.GetMetagameSave();
        HellforgedMetagameSaveData hellforgedMetagameSaveData = metagameSaveData.GetHellforgedMetagameSaveData();

        var classDatas = saveManager.GetBalanceData().GetClassDatas();

        #region Hellforged clan (Mortalita) Setup

        // List.Find returns the first class whose required DLC is Hellforged, or null if there is
        // none.
        var hcClassData = saveManager.GetBalanceData().GetClassDatas().Find(cd => cd.GetRequiredDlc() == DLC.Hellforged);
        clanChecklistSection.Set(hcClassData, saveManager, 0);

        // All other clan combo victories
        List<SubclanVictoryItem.Data> additionalClanVictoryItemDatas = classDatas
            .Where(cd => cd != hcClassData)
            .Select(mainClassData =>
            {
                // Each item pairs a class, as main, with the Hellforged class, as subclass.
                return new SubclanVictoryItem.Data(mainClassData, hcClassData, metagameSaveData);
            } ).ToList();
        // The returned views are kept so that ApplyChanges and the animation can reach them.
        additionalSubclanVictoryItems = additionalSubclanVictoryLayout.PopulateViewList<SubclanVictoryItem.Data, SubclanVictoryItem>(additionalClanVictoryItemDatas);

        // All other clan card masteries
        List<ClassCardMasteryMeterUI.Data> additionalCardMasteryMeterDatas = classDatas
            .Where(cd => cd.GetRequiredDlc() == DLC.None)
            .Append(null) // A null class is used for clanless data
            .Select(cd => new ClassCardMasteryMeterUI.Data(cd, saveManager.GetClassCardCollectionData(cd?.GetID(), DLC.Hellforged))).ToList();
        // The meters follow base-game class order, with the clanless meter last. Each meter's card
        // data is requested with DLC.Hellforged. For example, three base-game classes give four
        // meters.
        additionalCardMasteryMeters = additionalCardMasteryLayout.PopulateViewList<ClassCardMasteryMeterUI.Data, ClassCardMasteryMeterUI>(additionalCardMasteryMeterDatas);

        #endregion

        #region Divine Fights

        // For n classes the nested loops give n*(n-1) ordered pairs, so A/B and B/A are separate
        // items. For example, 5 classes give 20 items. Unlike the combo list above, this list also
        // includes the Hellforged class.
        List<SubclanVictoryItem.Data> divineVictoryItemDatas = new List<SubclanVictoryItem.Data>();

        foreach (ClassData mainClassData in classDatas)
        {
            foreach (ClassData subClassData in classDatas)
            {
                if (mainClassData == subClassData) { continue; }

                // covenantLevels holds two entries for the pair: the boss defeat covenant level
                // read with 0 and with 1 as the last argument.
                divineVictoryItemDatas.Add(new SubclanVictoryItem.Data
                {
                    mainClassData = mainClassData,
                    subClassData = subClassData,
                    covenantLevels = new List<int> { hellforgedMetagameSaveData.GetBossDefeatCovenantLevel(mainClassData.GetID(), subClassData.GetID(), 0),
                        hellforgedMetagameSaveData.GetBossDefeatCovenantLevel(mainClassData.GetID(), subClassData.GetID(), 1) }
                });
            }
        }
        divineVictoryItems = divineVictoryLayout.PopulateViewList<SubclanVictoryItem.Data, SubclanVictoryItem>(divineVictoryItemDatas);

        #endregion

        #region Divine Masteries

        // Unlike the Hellforged meters, this takes every class, not only base-game ones, and
        // requests card data without a DLC argument.
        List<ClassCardMasteryMeterUI.Data> divineMasteryMeterDatas = classDatas
            .Append(null) // A null class is used for clanless data
            .Select(cd => new ClassCardMasteryMeterUI.Data(cd, saveManager.GetClassCardCollectionData(cd?.GetID()))).ToList();
        // These views are DivineCardMasteryMeter, which displays divineMasteredCards rather than
        // plain mastery.
        divineCardMasteryMeters = divineMasteryLayout.PopulateViewList<ClassCardMasteryMeterUI.Data, DivineCardMasteryMeter>(divineMasteryMeterDatas);

        #endregion
    }

    public override bool ApplyChanges(List<ChecklistChangeData> changeDatas)
    {
        // The flag is reset on each call, so the result reflects only this batch of changes.
        HasChanges = false;

        // The clan section receives the whole list and picks out what applies to it.
        HasChanges |= clanChecklistSection.SetChangeData(changeDatas);

        foreach (ChecklistChangeData change in changeDatas)
        {
            // Each change is offered to every view of the matching list, and each view's
            // TrySetChangeData filters by its own class. Any acceptance sets HasChanges. Features
            // that match no case are ignored.
            switch (change.feature)
            {
                case ChecklistFeature.ClanComboVictory:
                    foreach (SubclanVictoryItem item in additionalSubclanVictoryItems)
                    {
                        HasChanges |= item.TrySetChangeData(change);
                    }
                    break;
                // The when guard lets only Hellforged card mastery changes reach these meters.
                // CardsMastered changes for other DLC match no case.
                case ChecklistFeature.CardsMastered when change.dlc == DLC.Hellforged:
                    foreach (ClassCardMasteryMeterUI meter in additionalCardMasteryMeters)
                    {
                        HasChanges |= meter.TrySetChangeData(change);
                    }
                    break;
                case ChecklistFeature.ClanComboDivineVictory:
                    foreach (SubclanVictoryItem item in divineVictoryItems)
                    {
                        HasChanges |= item.TrySetChangeData(change);
                    }
                    break;
                case ChecklistFeature.CardsDivineMastered:
                    foreach (DivineCardMasteryMeter item in divineCardMasteryMeters)
                    {
                        HasChanges |= item.TrySetChangeData(change);
                    }
                    break;
            }
        }

        return HasChanges;
    }

    public override IEnumerator AnimateChangesCoroutine(BalanceData.ChecklistChangeAnimationTiming timing, System.Action<Vector3> handleChangeApplied)
    {
        yield return clanChecklistSection.AnimateChangeCoroutine(timing, handleChangeApplied);

        // Each nested coroutine is yielded to completion, so views animate strictly one after
        // another, in list order.
        if (!additionalSubclanVictoryItems.IsNullOrEmpty())
        {
            foreach (SubclanVictoryItem item in additionalSubclanVictoryItems)
            {
                yield return item.AnimateChangeCoroutine(timing, handleChangeApplied);
            }
        }

        if (!additionalCardMasteryMeters.IsNullOrEmpty())
        {
            foreach (ClassCardMasteryMeterUI meter in additionalCardMasteryMeters)
            {
                yield return meter.AnimateChangeCoroutine(timing, handleChangeApplied);
            }
        }

        if (!divineVictoryItems.IsNullOrEmpty())
        {
            foreach (SubclanVictoryItem item in divineVictoryItems)
            {
                yield return item.AnimateChangeCoroutine(timing, handleChangeApplied);
            }
        }

        if (!divineCardMasteryMeters.IsNullOrEmpty())
        {
            // A divine meter with no accepted change ends at once, so only changed meters take
            // time.
            foreach (DivineCardMasteryMeter meter in divineCardMasteryMeters)
            {
                yield return meter.AnimateChangeCoroutine(timing, handleChangeApplied);
            }
        }
    }
}
