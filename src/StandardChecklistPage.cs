/*
 * Builds the standard checklist page: one clan section per base-game class plus a clanless card
 * mastery meter, then routes changes and plays animations. ApplyChanges walks the sections that
 * Initialize stores. AnimateChangesCoroutine runs each section in order and the clanless meter
 * last.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

/// <summary> Standard checklist page for <see cref="ChecklistFeature.ClanVictory"/>, clan/clanless <see cref="ChecklistFeature.CardsMastered"/>, death badges etc.. </summary>
public class StandardChecklistPage : ChecklistPage
{
    [SerializeField] private LayoutGroup clanSectionsLayout;
    [SerializeField] private CardMasteryMeter clanlessCardMasteryMeter;
    private List<ClanChecklistSection> clanChecklistSections;

    public override IGameUIComponent GetDefaultGameUISelectable()
    {
        // Gives null when the sections list is null, for example before Initialize, or when the
        // chain yields no section.
        return clanChecklistSections?.GetValueOrDefault(0)?.GetDefaultGameUISelectable();
    }

    public override void Initialize(SaveManager saveManager)
    {
        // Only classes that need no DLC get a section, in balance data order.
        List<ClassData> clanClassDatas = saveManager.GetBalanceData().GetClassDatas().Where(cd => cd.GetRequiredDlc() == DLC.None).ToList();
        clanChecklistSections = clanSectionsLayout.PopulateViewList<ClassData, ClanChecklistSection, SaveManager>(clanClassDatas, saveManager);

        clanlessCardMasteryMeter.Set(saveManager.GetClassCardCollectionData(null, DLC.None));
    }

    public override bool ApplyChanges(List<ChecklistChangeData> changeDatas)
    {
        HasChanges = false;

        foreach (ChecklistChangeData change in changeDatas)
        {
            // Only clanless base-game card mastery changes reach the meter. Each match sets
            // HasChanges directly rather than asking the meter.
            if (change.feature == ChecklistFeature.CardsMastered && change.mainClassId == null && change.dlc == DLC.None)
            {
                clanlessCardMasteryMeter.SetChangeData(change);
                HasChanges = true;
            }
        }

        foreach (ClanChecklistSection clanSection in clanChecklistSections)
        {
            // Each section receives the whole list and filters it itself. The |= keeps any earlier
            // true.
            HasChanges |= clanSection.SetChangeData(changeDatas);
        }

        return HasChanges;
    }

    public override IEnumerator AnimateChangesCoroutine(BalanceData.ChecklistChangeAnimationTiming timing, System.Action<Vector3> handleChangeApplied)
    {
        if(!clanChecklistSections.IsNullOrEmpty())
        {
            foreach(ClanChecklistSection clanSection in clanChecklistSections)
            {
                yield return clanSection.AnimateChangeCoroutine(timing, handleChangeApplied);
            }
        }

        // The clanless meter animates after all sections, whether or not it received a change.
        yield return clanlessCardMasteryMeter.AnimateChangeCoroutine(timing, handleChangeApplied);
    }
}
