/*
 * Shows one clan's checklist entry: its champion portraits, its level meter or unlock progress,
 * one victory item per other clan and a card mastery meter. Set fills everything from save data
 * and clears any pending change. SetChangeData then rewinds the affected parts to their old
 * values. AnimateChangeCoroutine plays them forward to the new values. Champion portraits are
 * marked mastered only when the shown level, every victory item and the card meter are all at
 * their maximum, so mastery is recomputed after each of these steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LansaLix;

public class ClanChecklistSection : MonoBehaviour, IDataView<ClassData, SaveManager>
{
    [SerializeField] private List<ClanChecklistChampionUI> championPortraits = null;

    [SerializeField] private Image clanIcon = null;
    [SerializeField] private TMP_Text clanNameLabel = null;

    [SerializeField, Space] private LayoutGroup levelIndicatorLayout = null;
    [SerializeField] private TooltipProviderComponent levelTooltipProvider = null;
    [SerializeField] private GameObject unlockConditionsRoot = null;
    [SerializeField] private TMP_Text unlockConditionsLabel = null;
    [SerializeField] private MeterUI unlockConditionsMeter = null;

    [SerializeField, Space] private LayoutGroup subclanVictoryLayout = null;
    [SerializeField] private CardMasteryMeter cardMasteryMeter = null;

    [SerializeField] private bool includeDlcContent = false;
    


    private ClassData classData = null;
    private int maxLevel = 0;
    private int currentLevel = 0;
    /// <summary>
    /// Null until Set runs on an unlocked or locked clan; ShowingFullClanMastery treats null or
    /// empty as not mastered.
    /// </summary>
    private List<SubclanVictoryItem> victoryItems = null;
    private List<LevelIndicator> levelIndicators = null;
    private bool hasChangesToShow = false;

    /// <summary>
    /// Level indicators that SetLevelChangeData emptied and AnimateChangeCoroutine refills in
    /// order.
    /// </summary>
    private List<LevelIndicator> levelIndicatorsToChange = new List<LevelIndicator>();

    public void Set(ClassData classData, SaveManager saveManager, int index = 0)
    {
        // A null class hides the section and leaves the earlier state untouched.
        if (classData == null)
        {
            Clear();
            return;
        }
        gameObject.SetActive(true);

        this.classData = classData;


        var unlocked = saveManager.IsUnlocked(classData);
        // Each portrait index is checked separately, so one clan can show some champions unlocked
        // and others locked.
        for (var i = 0; i < championPortraits.Count; i++)
        {
            championPortraits[i].Set(saveManager.IsUnlocked(classData, i), classData.GetChampionIcon(i));
        }
        
        clanIcon.sprite = classData.GetIcon();
        TextMeshProHelper.SetLocKey(clanNameLabel, classData.GetTitleKey());

        levelIndicatorLayout.gameObject.SetActive(unlocked);
        unlockConditionsRoot.gameObject.SetActive(!unlocked);
        // An unlocked clan shows its level meter, and a locked one shows progress toward its
        // unlock condition instead; only one of the two roots is active.
        if (unlocked)
        {
            SetUpClanLevel(saveManager, classData);
        }
        else
        {
            TextMeshProHelper.SetLocKey(unlockConditionsLabel, classData.GetClassUnlockConditionKey());
            var unlockParam = classData.GetClassUnlockParam();
            var currentProgress = saveManager.GetTrackedValue(classData.GetClassUnlockCondition());
            unlockConditionsMeter.ShowValueOutOfTotal(currentProgress, unlockParam);
        }

        SetUpSubclanVictories(saveManager, classData);
        // With DLC content included the collection query gets null rather than DLC.None.
        DLC? dlc = includeDlcContent ? (DLC?)null : DLC.None;
        cardMasteryMeter.Set(saveManager.GetClassCardCollectionData(classData.GetID(), dlc));
        RefreshClassMastery();

        // Any pending change is dropped here, so SetChangeData has to be called after Set for its
        // changes to survive.
        levelIndicatorsToChange.Clear();
        hasChangesToShow = false;
    }

    public void Clear()
    {
        gameObject.SetActive(false);
    }

    private void SetUpClanLevel(SaveManager saveManager, ClassData classData)
    {
        var balance = saveManager.GetBalanceData();
        var classID = classData.GetID();
        
        maxLevel = balance.GetMaximumClassLevel();
        currentLevel = saveManager.GetClassLevel(classID);

        var levelTitle = string.Format("ClassNameAndLevelFormat".Localize(), classData.GetTitle(), currentLevel);
        string levelDescription = null;
        var levelData = new List<float>();
        // One fill value per level slot: slots below the current level are 1, slots above are 0,
        // and the current slot holds the XP fraction when a next level exists. With maxLevel 5,
        // currentLevel 3 and 40 of 100 XP, this gives 1, 1, 1, 0.4, 0.
        for (var i = 0; i < maxLevel; i++)
        {
            if (i == currentLevel && balance.HasNextClassLevel(currentLevel))
            {
                var currentXP = saveManager.GetClassXP(classID);
                var totalXP = balance.GetXPRequiredForNextClassLevel(currentLevel);
                var progress = currentXP / (float)totalXP;
                levelData.Add(progress);
                levelDescription = string.Format("ClassExperienceNeededFormat".Localize(), currentXP, totalXP);
            }
            else
            {
                // This also gives 1 to the current slot when no next level exists, and
                // levelDescription then stays null.
                levelData.Add(i > currentLevel ? 0 : 1);
            }
        }
        levelIndicators = levelIndicatorLayout.PopulateViewList<float, LevelIndicator>(levelData);
        GameObjectUtil.OrNull(levelTooltipProvider)?.SetTooltipLocalized(levelTitle, levelDescription);
    }

    private void SetUpSubclanVictories(SaveManager saveManager, ClassData mainClassData)
    {
        var saveData = saveManager.GetMetagameSave();
        var mainClassID = mainClassData.GetID();

        var data = new List<SubclanVictoryItem.Data>();
        // Builds one victory item per other clan, leaving out the main clan itself and, unless DLC
        // content is included, any clan that needs a DLC.
        foreach (var classData in saveManager.GetBalanceData().GetClassDatas())
        {
            if (classData.GetID() == mainClassID)
                continue;

            if (!includeDlcContent && classData.GetRequiredDlc()!= DLC.None)
                continue;

            data.Add(new SubclanVictoryItem.Data(mainClassData, classData, saveData));
        }
        victoryItems = subclanVictoryLayout.PopulateViewList<SubclanVictoryItem.Data, SubclanVictoryItem>(data);
    }

    private void RefreshClassMastery()
    {
        for (var i = 0; i < championPortraits.Count; i++)
        {
            championPortraits[i].SetMastered(ShowingFullClanMastery(i));
        }
    }

    private bool ShowingFullClanMastery(int championIndex)
    {
        // Reads currentLevel, which SetLevelChangeData rewinds and the animation steps forward, so
        // the answer matches what is on screen rather than the saved value.
        if (victoryItems.IsNullOrEmpty() || currentLevel < maxLevel)
        {
            return false;
        }

        foreach (var item in victoryItems)
        {
            if (!item.ShowingMaxLevelVictory(championIndex))
                return false;
        }

        // Every victory item must show its max-level victory for this champion index, and the card
        // meter must be full as well.
        return cardMasteryMeter.ShowingFullMastery();
    }

    public bool SetChangeData(List<ChecklistChangeData> changes)
    {
        // Returns true when at least one change for this clan was accepted and so needs animating.
        hasChangesToShow = false;
        foreach (var change in changes)
        {
            // Changes for other clans are skipped, and so are DLC changes when this section
            // excludes DLC content.
            if (classData == null || change.mainClassId!=classData.GetID())
                continue;

            if (!includeDlcContent && change.dlc != DLC.None)
                continue;

            switch (change.feature)
            {
                case ChecklistFeature.CardsMastered:
                    if (includeDlcContent || change.dlc == DLC.None)
                    {
                        cardMasteryMeter.SetChangeData(change);
                        hasChangesToShow = true;
                    }
                    break;
                case ChecklistFeature.ClassLevel:
                    SetLevelChangeData(change);
                    hasChangesToShow = true;
                    break;
                case ChecklistFeature.ClanComboVictory:
                    if (!victoryItems.IsNullOrEmpty())
                    {
                        foreach (var victory in victoryItems)
                        {
                            // Every victory item is offered the change, and the section counts as
                            // changed if any one of them takes it.
                            hasChangesToShow |= victory.TrySetChangeData(change);
                        }
                    }
                    break;
            }
        }
        if (hasChangesToShow)
        {
            // Recomputes the portraits from the rewound values, so a mastery that the changes
            // would bring is not shown before it is animated.
            RefreshClassMastery();
        }
        return hasChangesToShow;
    }

    private void SetLevelChangeData(ChecklistChangeData change)
    {
        // Puts the displayed level back to the old value; AnimateChangeCoroutine adds one for each
        // indicator it refills.
        currentLevel = change.oldValue;

        levelIndicatorsToChange.Clear();
        // Empties the indicators from oldValue up to newValue minus one. For a change from 2 to 4
        // that is indicators 2 and 3, and indices outside the list are skipped.
        for (var i = change.oldValue; i < change.newValue; i++)
        {
            if (levelIndicators.HasIndex(i))
            {
                levelIndicators[i].SetFilled(false);
                levelIndicatorsToChange.Add(levelIndicators[i]);
            }
        }
    }

    public IGameUIComponent GetDefaultGameUISelectable()
    {
        // Focus goes to the level meter when the clan is unlocked and to the unlock conditions
        // otherwise.
        if (levelIndicatorLayout.gameObject.activeSelf)
            return levelIndicatorLayout.GetComponent<IGameUIComponent>();
        return unlockConditionsRoot.GetComponent<IGameUIComponent>();
    }

    public IEnumerator AnimateChangeCoroutine(BalanceData.ChecklistChangeAnimationTiming timing,  System.Action<Vector3> changeAppliedCallback)
    {
        if (!hasChangesToShow)
            yield break;

        // Takes the mastery state for each champion before anything moves, so that only newly
        // reached mastery is animated at the end.
        var wasShowingFullMastery = new List<bool>();
        for (var i = 0; i < championPortraits.Count; i++)
        {
            wasShowingFullMastery.Add(ShowingFullClanMastery(i));
        }

        if (!levelIndicatorsToChange.IsNullOrEmpty())
        {
            foreach (var levelIndicator in levelIndicatorsToChange)
            {
                // Raises the displayed level before each refill, so ShowingFullClanMastery can see
                // the max level once the last indicator is filled.
                currentLevel++;
                yield return levelIndicator.AnimateChangeCoroutine(true, timing, changeAppliedCallback);
            }
        }

        foreach (var victoryItem in victoryItems)
        {
            yield return victoryItem.AnimateChangeCoroutine(timing, changeAppliedCallback);
        }

        yield return cardMasteryMeter.AnimateChangeCoroutine(timing, changeAppliedCallback);

        // A portrait plays its mastery animation only when it went from not mastered to mastered
        // during this run.
        for (var i = 0; i < championPortraits.Count; i++)
        {
            if (!wasShowingFullMastery[i] && ShowingFullClanMastery(i))
            {
                yield return championPortraits[i].AnimateMasteryCoroutine(timing, changeAppliedCallback);
            }
        }

        yield return CoreUtil.WaitForSecondsOrBreak(timing.changeAnimationSpacing);
    }
}
