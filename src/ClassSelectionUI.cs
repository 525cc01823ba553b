/*
 * Base selector over class options built from ClassData plus one trailing random entry, tracking a
 * current selection and a separate non-interactable mark by index. Subclasses override the empty
 * refresh, input and default-selectable hooks; each selection change passes through SetIndex,
 * which dispatches classSelectedSignal with the new and the previous option.
 */
using LansaLix;
using System;
using System.Collections.Generic;

/// <summary>
/// Presents an array of available ClassData, with the ability to set and get the <see cref="currentClass"/> and <see cref="currentIndex"/>.
/// Also exposes a method for supplying a SaveManager, which it will use to determine whether or not each ClassData can be selected
/// (based on whether or not it has been unlocked already in a previous game).
/// </summary>
public class ClassSelectionUI : NavigationGroup
{
    public const string RANDOM_ID = "random";

    /// <summary>
    /// Null whenever currentIndex lies outside the list, for example -1 after SetSelectedClass with
    /// an unknown ID.
    /// </summary>
    public ClassOptionData currentClass { get; private set; }
    public int currentIndex { get; private set; }
    public ClassOptionData currentNonInteractableClass { get; private set; } 
    /// <summary>
    /// -1 means no class is marked.
    /// </summary>
    public int currentNonInteractableIndex { get; private set; } = -1;

    public Signal<ClassOptionData, ClassOptionData> classSelectedSignal = new Signal<ClassOptionData, ClassOptionData>();

    protected List<ClassOptionData> availableClasses = new List<ClassOptionData>();

    /// <summary>
    /// The random option has no classData and reports the random constant as its ID; Matches
    /// compares IDs only, so a null other matches only an option whose ID is null.
    /// </summary>
    public class ClassOptionData
    {
        public bool isRandom;
        public ClassData classData;
        public bool isLocked;

        public string GetID()
        {
            return isRandom ? ClassSelectionUI.RANDOM_ID : classData?.GetID();
        }

        public bool Matches(ClassOptionData other)
        {
            return GetID() == other?.GetID();
        }

        public override string ToString()
        {
            return (isRandom ? "Random" : classData?.GetTitle()) + (isLocked ? "(locked)" : "");
        }
    }

    public void SetAvailableClasses(List<ClassData> classes, SaveManager saveManager)
    {
        availableClasses.Clear();

        foreach (var classData in classes)
        {
            // Locked classes are still listed, flagged through isLocked, and the random option
            // always comes last.
            availableClasses.Add(new ClassOptionData()
            {
                classData = classData,
                isLocked = !saveManager.IsUnlockedAndAvailableWhenStartingRun(classData)
            });
        }

        availableClasses.Add(new ClassOptionData()
        {
            isRandom = true
        });

        // Falls back to index 0 when currentClass is not among the rebuilt entries; the resulting
        // SetIndex dispatches the selection signal.
        int index = availableClasses.IndexOf(currentClass);
        if (index == -1)
        {
            index = 0;
        }

        RefreshClasses(saveManager);
        SetIndex(index);
    }

    public void SetSelectedClass(string classID)
    {
        if (classID == ClassSelectionUI.RANDOM_ID)
        {
            int randomIndex = availableClasses.FindIndex((cd) => cd.isRandom);
            SetIndex(randomIndex);
            return;
        }
        // An unknown ID yields -1, which clears currentClass and still dispatches the signal.
        int index = availableClasses.FindIndex((cd) => cd?.GetID() == classID);
        SetIndex(index);
    }

    public void SetNonInteractableClass(string classID)
    {
        if (classID == ClassSelectionUI.RANDOM_ID)
        {
            // The random ID clears the mark instead of pointing at the random entry.
            SetNonInteractableIndex(-1);
            return;
        }
        int index = availableClasses.FindIndex((cd) => cd?.GetID() == classID);
        SetNonInteractableIndex(index);
    }

    public virtual IGameUIComponent GetDefaultGameSelectable()
    {
        return null;
    }

    protected virtual void RefreshClasses(SaveManager saveManager)
    {
    }

    protected void AdjustIndex(int amount)
    {
        // Wraps around at both ends: with four classes plus random (count 5), index 4 + 1 becomes
        // 0 and index 0 - 1 becomes 4.
        currentIndex += amount;
        if (currentIndex >= availableClasses.Count)
        {
            currentIndex = 0;
        }
        else if(currentIndex < 0)
        {
            currentIndex = availableClasses.Count - 1;
        }

        SetIndex(currentIndex);
    }

    protected virtual void SetIndex(int index)
    {
        // The signal is dispatched even when the index has not changed, carrying the previous
        // option for comparison.
        var oldClass = currentClass;
        currentIndex = index;
        if (availableClasses != null && availableClasses.HasIndex(index))
        {
            currentClass = availableClasses[index];
        }
        else
        {
            currentClass = null;
        }

        RefreshSelectedClass();

        classSelectedSignal?.Dispatch(currentClass, oldClass);
    }

    protected virtual void SetNonInteractableIndex(int index)
    {
        // Unlike SetIndex, this dispatches no signal and only triggers the refresh hook.
        currentNonInteractableIndex = index;
        if (availableClasses != null && availableClasses.HasIndex(index))
        {
            currentNonInteractableClass = availableClasses[index];
        }
        else
        {
            currentNonInteractableClass = null;
        }

        RefreshNonInteractableClass();
    }

    protected virtual void RefreshSelectedClass()
    {
    }

    protected virtual void RefreshNonInteractableClass()
    {
    }

    public virtual bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        return false;
    }
}
