/*
 * Base runtime state for a status effect on a character: Setup copies configuration out of a
 * StatusEffectData into private fields, and subclasses override hooks for triggering,
 * targetability, stacking and visual damage. Triggering has two phases: a caller asks TestTrigger,
 * which may also write into OutputTriggerParams, then runs the Trigger coroutine. Trigger plays
 * the triggered sound, runs the subclass's OnTriggered and marks the output as triggered.
 * InputTriggerParams carries the context of the event, and PropagateOutputResults copies damage
 * and the two permission flags from an output back into the input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LansaLix.Logging;

public abstract class StatusEffectState
{
    // NOTE: Do not add data here per effect state! Only add members that will be used by multiple state subclasses. Adding stuff here may cause unexpected snapshot issues (e.g. message player gets stuck in limbo) when loading profiles!
    public abstract class TriggerParams
    {
        /// <summary>
        /// Sentinel meaning a field has not been set; the OutputTriggerParams getters replace it
        /// with a default.
        /// </summary>
        public const int UNSET = -1;

        public override string ToString()
        {
            // Dumps the public fields as JSON through Unity's JsonUtility.
            return JsonUtility.ToJson(this);
        }
    }

    public sealed class InputTriggerParams : TriggerParams
    {
        public int damage;
        public int damageSustained;
        public int damageBlocked;
        public int unmodifiedDamage;
        public bool canAttackOrHeal = true;
        public bool canFireTriggers = true;

        public CharacterState associatedCharacter; // The character that has this status effect.
        public CharacterState attacked; // The character being attacked.
        public CharacterState attacker; // In an attack, the character attacking. For god status effects, this may be null.
        public CardState damageSourceCard; // For god status triggers this may be null.
        public RelicState suppressingRelic;
        public bool damageSourceCardFinishingResolution;
        public Damage.Type damageType;

        public CombatManager combatManager;
        public RoomManager roomManager;
        public PlayerManager playerManager;

        public bool fromEaten;

        /// <summary>
        /// The combat manager is the only field set on construction; everything else starts at its
        /// default, with both permission flags true.
        /// </summary>
        public InputTriggerParams(CombatManager combatManager)
        {
            this.combatManager = combatManager;
        }

        /// <summary>
        /// Copies only damage, canAttackOrHeal and canFireTriggers; damageSustained, damageBlocked
        /// and the other inputs keep their values.
        /// </summary>
        public void PropagateOutputResults(OutputTriggerParams outputTriggerParams)
        {
            damage = outputTriggerParams.damage;
            canAttackOrHeal = outputTriggerParams.canAttackOrHeal;
            canFireTriggers = outputTriggerParams.canFireTriggers;
        }
    }

    public sealed class OutputTriggerParams : TriggerParams
    {
        public int damage;
        public int damageBlocked;
        /// <summary>
        /// Stays UNSET until an effect overrides the displayed number; GetVisualDamage then falls
        /// back to damage.
        /// </summary>
        public int visualDamage = UNSET;
        public int movementSpeed = DefaultMovementSpeed;
        /// <summary>
        /// UNSET means one stack; see GetNumStacks.
        /// </summary>
        public int count = UNSET;

        public TargetMode attackTargetMode = TargetMode.FrontInRoom;

        public bool canAttackOrHeal = true;
        public bool canFireTriggers = true;
        public bool statusTriggered;
        public bool supressStatusEffectIcon; // Useful when handling hidden messages. e.g. Trample doesn't need to show an icon if only triggered from another trample

        /// <summary>
        /// With damage 5 and visualDamage left UNSET this returns 5; with visualDamage set to 3 it
        /// returns 3.
        /// </summary>
        public int GetVisualDamage()
        {
            if (visualDamage == UNSET)
            {
                return damage;
            }
            else
            {
                return visualDamage;
            }
        }

        public int GetNumStacks()
        {
            // Only UNSET maps to 1; an explicit count of 0 is returned as 0.
            if (count == UNSET)
            {
                return 1;
            }
            else
            {
                return count;
            }
        }
    }

    /// <summary>
    /// Values reported by GetTriggerOrder: 0 for most effects, 1 for trample.
    /// </summary>
    public enum TriggerOrder
    {
        Default = 0,
        Trample = 1,
    }

    public const int DefaultMovementSpeed = 1;

    private string statusId;
    private Sprite icon;

    private StatusEffectData.TriggerStage triggerStage;
    /// <summary>
    /// The initial empty list only matters before Setup, which replaces it with the list the data
    /// returns.
    /// </summary>
    private List<StatusEffectData.TriggerStage> additionalTriggerStages = new List<StatusEffectData.TriggerStage>();

    private bool removeStackAtEndOfTurn;
    private bool removeAtEndOfTurn;
    private bool removeWhenTriggered;
    private bool removeAtEndOfTurnIfTriggered;
    private bool removeWhenTriggeredAfterCardPlayed;
    /// <summary>
    /// Runtime flag that is not loaded from data; it starts false and is changed only through
    /// SetMarkForRemovalAfterCardPlayed.
    /// </summary>
    private bool markedForRemovalAfterCardPlayed;
    private bool isStackable;
    private bool showStackCount;
    private bool showNotificationsOnRemoval;

    private string paramStr;
    private int paramInt;
    private int paramSecondaryInt;
    private float paramFloat;
    private string appliedSfxName;
    private string triggeredSfxName;

    private StatusEffectData.DisplayCategory displayCategory;
    private StatusEffectData _sourceData;
    private CharacterState associatedCharacter; // Source character for status effects on heroes and monsters. Room for dungeon actors.

    protected RelicManager relicManager;

    /// <summary>
    /// Must run before the state is used, since every getter reads fields filled here.
    /// markedForRemovalAfterCardPlayed is not touched, so a second Setup keeps its current value.
    /// </summary>
    public void Setup(StatusEffectData statusEffectData, RelicManager relicManager, CharacterState character)
    {
        Log.Verbose(LansaLix.Logging.LogGroups.Gameplay, "Running StatusEffectState.Setup for " + statusEffectData.GetStatusEffectStateName());

        _sourceData = statusEffectData;
        statusId = statusEffectData.GetStatusId();
        icon = statusEffectData.GetIcon();
        triggerStage = statusEffectData.GetPrimaryTriggerStage();
        additionalTriggerStages = statusEffectData.GetAdditionalTriggerStages();
        removeStackAtEndOfTurn = statusEffectData.GetRemoveStackAtEndOfTurn();
        removeAtEndOfTurn = statusEffectData.GetRemoveAtEndOfTurn();
        removeWhenTriggered = statusEffectData.GetRemoveWhenTriggered();
        removeAtEndOfTurnIfTriggered = statusEffectData.GetRemoveAtEndOfTurnIfTriggered();
        removeWhenTriggeredAfterCardPlayed = statusEffectData.GetRemoveWhenTriggeredAfterCardPlayed();
        isStackable = statusEffectData.IsStackable();
        showStackCount = statusEffectData.ShowStackCount();
        showNotificationsOnRemoval = statusEffectData.ShowNotificationsOnRemoval();
        paramStr = statusEffectData.GetParamStr();
        paramInt = statusEffectData.GetParamInt();
        paramSecondaryInt = statusEffectData.GetParamSecondaryInt();
        paramFloat = statusEffectData.GetParamFloat();
        displayCategory = statusEffectData.GetDisplayCategory();
        appliedSfxName = statusEffectData.GetAppliedSFXName();
        triggeredSfxName = statusEffectData.GetTriggeredSFXName();
        associatedCharacter = character;
        this.relicManager = relicManager;
    }

    /// <summary>
    /// Creates a fresh instance of the passed state's runtime type through Activator, which needs a
    /// parameterless constructor. The instance is configured from this instance's own source data,
    /// relic manager and character. Because Setup reloads everything from data, runtime changes
    /// such as SetRemoveAtEndOfTurn or the removal mark are not carried over.
    /// </summary>
    public StatusEffectState ShallowCopy(StatusEffectState state)
    {
        StatusEffectState newState = (StatusEffectState)Activator.CreateInstance(state.GetType());
        
        newState.Setup(_sourceData, relicManager, associatedCharacter);

        return newState;
    }

    public StatusEffectData GetSourceStatusEffectData()
    {
        return _sourceData;
    }

    public string GetStatusId()
    {
        return statusId;
    }

    /// <summary>
    /// Looks up the localized name for a single stack of this status id.
    /// </summary>
    public string GetDisplayName(bool inBold = false)
    {
        return StatusEffectManager.GetLocalizedName(statusId, 1, inBold, true, false);
    }

    /// <summary>
    /// By default the effect always triggers and leaves the output untouched; overrides may also
    /// adjust outputTriggerParams here.
    /// </summary>
    public virtual bool TestTrigger(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        return true;
    }

    protected virtual IEnumerator OnTriggered(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        yield break;
    }

    /// <summary>
    /// The sound plays before the effect runs, and statusTriggered is set only after OnTriggered
    /// has fully finished.
    /// </summary>
    public IEnumerator Trigger(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        SoundManager.PlaySfxSignal.Dispatch(triggeredSfxName);

        yield return OnTriggered(inputTriggerParams, outputTriggerParams);

        outputTriggerParams.statusTriggered = true;
    }

    /// <summary>
    /// Non-stackable effects are capped at one stack; stackable ones are capped only by
    /// int.MaxValue.
    /// </summary>
    public virtual int GetMaxStacks()
    {
        if (!isStackable)
        {
            return 1;
        }

        return int.MaxValue;
    }

    public virtual void OnStacksAdded(CharacterState character, int numStacksAdded)
    { }

    public virtual void OnStacksRemoved(CharacterState character, int numStacksRemoved)
    { }

    /// <summary>
    /// By default the magnitude equals the stack count, which matches GetMagnitudePerStack
    /// returning 1.
    /// </summary>
    public virtual int GetEffectMagnitude(int stacks = 1)
    {
        return stacks;
    }

    public virtual int GetMagnitudePerStack()
    {
        return 1;
    }

    public virtual bool GetUnitIsTargetable(bool inCombat)
    {
        return true;
    }

    /// <summary>
    /// By default visualDamage is left unchanged; overrides may rewrite it through the ref
    /// parameter.
    /// </summary>
    public virtual void ModifyVisualDamage(ref int visualDamage, int damageApplied, int unmodifiedDamage, int damageSustained, int damageBlocked, CharacterState attacker, CharacterState target)
    { }

    public virtual int GetTriggerOrder()
    {
        return (int)TriggerOrder.Default;
    }

    /// <summary>
    /// True when the stage is the primary one or any of the additional stages.
    /// </summary>
    public bool IsValidTriggerStage(StatusEffectData.TriggerStage testTriggerStage)
    {
        return triggerStage == testTriggerStage || additionalTriggerStages.Contains(testTriggerStage);
    }

    public bool GetRemoveStackAtEndOfTurn()
    {
        return removeStackAtEndOfTurn;
    }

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

    public void SetMarkForRemovalAfterCardPlayed(bool setMarked)
    {
        markedForRemovalAfterCardPlayed = setMarked;
    }

    public bool GetMarkForRemovalAfterCardPlayed()
    {
        return markedForRemovalAfterCardPlayed;
    }

    public bool IsStackable()
    {
        return isStackable;
    }

    public bool ShowStackCount()
    {
        return showStackCount;
    }

    public bool ShowNotificationsOnRemoval()
    {
        return showNotificationsOnRemoval;
    }

    /// <summary>
    /// Overrides the data-driven end-of-turn removal flag at runtime; a later Setup restores the
    /// data value.
    /// </summary>
    public void SetRemoveAtEndOfTurn(bool value)
    {
        removeAtEndOfTurn = value;
    }

    public Sprite GetIcon()
    {
        return icon;
    }

    public StatusEffectData.DisplayCategory GetDisplayCategory()
    {
        return displayCategory;
    }

    public CharacterState GetAssociatedCharacter()
    {
        return associatedCharacter;
    }

    public string GetParamStr()
    {
        return paramStr;
    }

    public int GetParamInt()
    {
        return paramInt;
    }

    public int GetParamSecondaryInt()
    {
        return paramSecondaryInt;
    }

    public float GetParamFloat()
    {
        return paramFloat;
    }

    public string GetAppliedSfxName()
    {
        return appliedSfxName;
    }

    public string GetTriggeredSfxName()
    {
        return triggeredSfxName;
    }

}
