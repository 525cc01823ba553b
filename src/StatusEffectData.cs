/*
 * Serializable authoring data for one status effect. It holds the id, a state name, the icon,
 * sounds, VFX, display category, the stages at which the effect triggers, its removal rules and
 * generic int, float and string parameters. Fields are private with getters, except the four extra
 * VFX lists, which are public. Its nested enums define the display categories and trigger stages
 * that the status state classes test against.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

[Serializable]
public sealed class StatusEffectData
{
    /// <summary>
    /// Category of the effect. The tooltip ties it to the icon colour, and the clear-debuff status
    /// removes Negative effects that also implement IDamageStatusEffect.
    /// </summary>
    public enum DisplayCategory : byte
    {
        Positive,
        Negative,
        Persistent
    }

    /// <summary>
    /// Points in combat at which an effect can be evaluated. Each effect has one primary stage plus
    /// an optional list of extra stages. Members take implicit values by position, so inserting or
    /// reordering members changes which stage already serialized data maps to.
    /// </summary>
    public enum TriggerStage : byte
    {
        None,
        OnCombatTurnInert,
        OnPreMovement,
        OnPreAttacked,
        OnAttacked,
        OnPreAttacking,
        OnPostCombatRegen,
        OnPostCombatPoison,
        OnAmbush,
        OnRelentless,
        OnMultistrike,
        OnAttractDamage,
        OnCombatTurnDazed,
        OnPostRoomCombat,
        OnAttackTargetModeRequested,
        OnMonsterTeamTurnBegin,
        OnDeath,
        OnPostAttacking,
        OnPreCharacterTrigger,
        OnPreAttackedSpellShield,
        OnPreAttackedDamageShield,
        OnCombatTurnSpark,
        OnPreAttackedArmor,
        OnPreAttackedFragile,
        OnPreEaten,
        OnPostEaten,
        OnAlmostPostRoomCombat
    }

    public enum VFXDisplayType
    {
        Default,
        LastStack
    }

    [SerializeField]
    private string statusEffectStateName;
    public string GetStatusEffectStateName() { return statusEffectStateName; }

    [SerializeField]
    private string statusId;
    public string GetStatusId() { return statusId; }

    [SerializeField]
    private Sprite icon;
    public Sprite GetIcon() { return icon; }

    [SerializeField]
    private string appliedSFXName;
    public string GetAppliedSFXName() { return appliedSFXName; }

    [SerializeField]
    private string triggeredSFXName;
    public string GetTriggeredSFXName() { return triggeredSFXName; }

    [SerializeField, Tooltip("This category determines the color used for the icon.")]
    private DisplayCategory displayCategory;

    [SerializeField]
    private VFXDisplayType vfxDisplayType;
    public VFXDisplayType GetVFXDisplayType() { return vfxDisplayType; }

    [SerializeField, VfxAtLoc(VfxAtLoc.LocAttr.Character), Tooltip("The VFX to display on the character when the status effect is added.")]
    private VfxAtLoc addedVFX;
    public VfxAtLoc GetOnAddedVFX() { return addedVFX; }
    /// <summary>
    /// These lists are public as well as serialized, so code can replace them directly, unlike the
    /// single VFX fields next to them.
    /// </summary>
    [SerializeField]
    public VfxAtLocList moreAddedVFX;
    public VfxAtLocList GetMoreOnAddedVFX() { return moreAddedVFX; }

    [SerializeField, VfxAtLoc(VfxAtLoc.LocAttr.Character), Tooltip("The VFX to display on the character while this status effect is active")]
    private VfxAtLoc persistentVFX;
    public VfxAtLoc GetPersistentVFX() { return persistentVFX; }
    [SerializeField]
    public VfxAtLocList morePersistentVFX;
    public VfxAtLocList GetMorePersistentVFX() { return morePersistentVFX; }

    [SerializeField, VfxAtLoc(VfxAtLoc.LocAttr.Character), Tooltip("The VFX to display on the character when the effect is triggered.")]
    private VfxAtLoc triggeredVFX;
    public VfxAtLoc GetOnTriggeredVFX() { return triggeredVFX; }
    [SerializeField]
    public VfxAtLocList moreTriggeredVFX;
    public VfxAtLocList GetMoreOnTriggeredVFX() { return moreTriggeredVFX; }

    [SerializeField, VfxAtLoc(VfxAtLoc.LocAttr.Character), Tooltip("The VFX to display on the character when the status effect is removed.")]
    private VfxAtLoc removedVFX;
    public VfxAtLoc GetOnRemovedVFX() { return removedVFX; }
    [SerializeField]
    public VfxAtLocList moreRemovedVFX;
    public VfxAtLocList GetMoreOnRemovedVFX() { return moreRemovedVFX; }

    /// <summary>
    /// Corrupt poison passes this as the VFX shown at the hit when it applies damage.
    /// </summary>
    [SerializeField, VfxAtLoc(VfxAtLoc.LocAttr.Character), Tooltip("The VFX to display on a character when it is damaged/affected by this effect.")]
    private VfxAtLoc affectedVFX;
    public VfxAtLoc GetOnAffectedVFX() { return affectedVFX; }

    public DisplayCategory GetDisplayCategory()
    {
        return displayCategory;
    }

    [SerializeField]
    private TriggerStage triggerStage;

    /// <summary>
    /// Initialised empty so that GetAdditionalTriggerStages returns a list rather than null for
    /// instances created in code.
    /// </summary>
    [SerializeField]
    private List<TriggerStage> additionalTriggerStages = new List<TriggerStage>();

    public TriggerStage GetPrimaryTriggerStage() { return triggerStage; }

    /// <summary>
    /// Returns the stored list itself, so a caller that changes it changes this data.
    /// </summary>
    public List<TriggerStage> GetAdditionalTriggerStages() { return additionalTriggerStages; }

    /// <summary>
    /// Defaults to true. Together with showStackCount it decides whether a stack count is shown.
    /// </summary>
    [SerializeField]
    private bool isStackable = true;

    [SerializeField]
    private bool showStackCount = true;

    [SerializeField]
    private bool removeStackAtEndOfTurn = false;

    [SerializeField]
    private bool removeAtEndOfTurn = false;

    [SerializeField]
    private bool removeWhenTriggered = false;

    [SerializeField, Tooltip("This is the same as Remove When Triggered except it will be removed only after the card currently being played finishes playing\n\nNOTE: This should only be used for status effects that are triggered by a card being played.")]
    private bool removeWhenTriggeredAfterCardPlayed = false;

    [SerializeField]
    private bool removeAtEndOfTurnIfTriggered = false;

    [SerializeField]
    private bool showOnPyreHeart = false;

    [SerializeField]
    private bool showNotificationsOnRemoval = true;

    [SerializeField]
    private string paramStr;
    public string GetParamStr() { return paramStr;  }

    [SerializeField]
    private int paramInt;
    public int GetParamInt() { return paramInt; }

    [SerializeField]
    private int paramSecondaryInt;
    public int GetParamSecondaryInt() { return paramSecondaryInt; }

    [SerializeField]
    private float paramFloat;
    public float GetParamFloat() { return paramFloat; }

    public bool GetRemoveStackAtEndOfTurn() { return removeStackAtEndOfTurn; }

    public bool GetRemoveAtEndOfTurn()
    {
        return removeAtEndOfTurn;
    }

    public bool GetRemoveWhenTriggered()
    {
        return removeWhenTriggered;
    }

    public bool GetRemoveAtEndOfTurnIfTriggered()
    {
        return removeAtEndOfTurnIfTriggered;
    }

    public bool GetRemoveWhenTriggeredAfterCardPlayed()
    {
        return removeWhenTriggeredAfterCardPlayed;
    }

    public bool IsStackable()
    {
        return isStackable;
    }

    /// <summary>
    /// A count is shown only for stackable effects; clearing isStackable hides the count even when
    /// showStackCount is true.
    /// </summary>
    public bool ShowStackCount()
    {
        return isStackable && showStackCount;
    }

    public bool ShowNotificationsOnRemoval()
    {
        return showNotificationsOnRemoval;
    }

    public bool ShowOnPyreHeart()
    {
        return showOnPyreHeart;
    }
}
