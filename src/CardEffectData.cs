/*
 * Serializable, designer-edited parameter block for one card effect: the effect state name, the
 * target team and mode, target filters, VFX and animation, and generic int, string, bool, subtype,
 * character, room, card pool, upgrade and status-effect parameters for the code that runs the
 * effect. Apart from the constructors and the cheat setter, members only read fields. The few that
 * compute something roll or format the int range, copy status stacks through relic modifiers,
 * resolve subtype names to SubtypeData, or gather the cards and characters the effect references.
 * AdditionalTooltipData holds extra tooltip entries attached to an effect.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[Serializable]
public sealed class CardEffectData : ICardEffectDataOrState
{
    /// <summary>
    /// Values are numbered explicitly because Unity serializes enums by number, so renumbering
    /// would change saved selections.
    /// </summary>
    public enum HealthFilter
    {
        Both           = 0,
        Undamaged      = 1,
        Damaged        = 2
    };

    /// <summary>
    /// Values are numbered explicitly for the same serialization reason, so new modes need new
    /// numbers rather than a reorder.
    /// </summary>
    public enum CardSelectionMode
    {
        ChooseToHand                 = 0,
        RandomToHand                 = 1,
        ChooseToDeck                 = 2,
        RandomToDeck                 = 3,
        RandomToRoom                 = 4,
        RandomToHandWithUpgrades     = 5,
        RandomToRoomUntilCapacityFull = 6
    }

    [SerializeField] private string effectStateName;
    [EnumFlag]
    [SerializeField] private Team.Type targetTeamType = Team.Type.Heroes;
    [SerializeField] private TargetMode targetMode;
    /// <summary>
    /// Defaults to true, and the parameterized constructor also sets it to true.
    /// </summary>
    [SerializeField] private bool shouldTest = true;
    [SerializeField]
    [Tooltip("Filter based on the status effects on possible targets")]
    private string[] targetModeStatusEffectsFilter;
    [SerializeField]
    [Tooltip("Filter based on the health of possible targets")]
    private HealthFilter targetModeHealthFilter;
    [SerializeField]
    [Tooltip("Filter out enemy Bosses")]
    private bool targetIgnoreBosses;
    [SerializeField]
    private bool filterBasedOnMainSubClass;
    [SerializeField]
    [Tooltip("Determines if modifiers are copied to the new card being created")]
    private bool copyModifiersFromSource;
    [SerializeField]
    [Tooltip("Determines if temporary card modifiers are are ignored")]
    private bool ignoreTemporaryModifiersFromSource;
    [SerializeField]
    private string targetCharacterSubtype;
    [SerializeField]
    private CardType targetCardType;
    [SerializeField]
    private CardSelectionMode targetCardSelectionMode;
    [SerializeField]
    private CharacterUI.Anim animToPlay;
    [SerializeField]
    [VfxAtLoc(VfxAtLoc.LocAttr.Character)]
    [Tooltip("VFX to play on the unit causing the effect")]
    private VfxAtLoc appliedToSelfVFX;
    [SerializeField]
    [VfxAtLoc(VfxAtLoc.LocAttr.All)]
    [Tooltip("VFX to play on the target units")]
    private VfxAtLoc appliedVFX;
    [SerializeField]
    private bool useIntRange;
    [SerializeField]
    private int paramInt;
    [SerializeField]
    private int additionalParamInt;
    [SerializeField]
    private string paramStr;
    [SerializeField]
    private bool paramBool;
    [SerializeField]
    private string paramSubtype;
    [SerializeField]
    private int paramMinInt;
    [SerializeField]
    private int paramMaxInt;
    [SerializeField]
    private float paramMultiplier = 1f;
    [SerializeField]
    [Tooltip("Multiplier based on number of stacks on a status effect on this unit.")]
    private bool useStatusEffectStackMultiplier;
    [SerializeField]
    private string statusEffectStackMultiplier;
    [SerializeField]
    private StatusEffectStackData[] paramStatusEffects = new StatusEffectStackData[0];
    [SerializeField]
    private CharacterData paramCharacterData;
    [SerializeField]
    private CharacterData paramAdditionalCharacterData;
    [SerializeField]
    private List<CharacterData> paramCharacterDataPool;
    [SerializeField]
    private RoomData paramRoomData;
    [SerializeField]
    private CardPool paramCardPool;
    [SerializeField]
    private CardUpgradeMaskData paramCardFilter;
    [SerializeField]
    private CharacterTriggerData.Trigger paramTrigger;
    [SerializeField]
    private Vector3 paramTimingDelays = Vector3.zero;
    [SerializeField]
    private CardUpgradeData paramCardUpgradeData;
    [SerializeField]
    [Tooltip("Can be checked to manually prevent the CardEffect tooltip from appearing")]
    private bool hideTooltip;
    [SerializeField]
    [Tooltip("Enter the localization keys for additional tooltips to display for this effect")]
    private AdditionalTooltipData[] additionalTooltips = new AdditionalTooltipData[0];

    private StringBuilder stringBuilder = new StringBuilder(64);

    public CardEffectData()
    {
        
    }
    
    /// <summary>
    /// Builds an effect in code that targets the room, with testing on and an empty status filter
    /// and character pool rather than null. The single status stack is stored only when one is
    /// passed; otherwise paramStatusEffects keeps its empty default.
    /// </summary>
    public CardEffectData(string effectStateName, CharacterData paramCharacterData, Team.Type targetTeamType, StatusEffectStackData statusEffectStack = null)
    {
        this.effectStateName = effectStateName;
        this.paramCharacterData = paramCharacterData;
        this.targetTeamType = targetTeamType;

        this.shouldTest = true;
        this.targetMode = TargetMode.Room;
        this.targetModeStatusEffectsFilter = new string[0];
        this.paramCharacterDataPool = new List<CharacterData>();
        if (statusEffectStack != null)
        {
            this.paramStatusEffects = new [] { statusEffectStack };
        }
    }
    
    public string GetEffectStateName()
    {
        return effectStateName;
    }
    
    public TargetMode GetTargetMode()
    {
        return targetMode;
    }

    public string[] GetTargetModeStatusEffectsFilter()
    {
        return targetModeStatusEffectsFilter;
    }

    public HealthFilter GetTargetModeHealthFilter()
    {
        return targetModeHealthFilter;
    }

    public bool GetTargetIgnoreBosses()
    {
        return targetIgnoreBosses;
    }

    public bool GetFilterBasedOnMainSubClass()
    {
        return filterBasedOnMainSubClass;
    }

    public bool GetCopyModifiersFromSource()
    {
        return copyModifiersFromSource;
    }

    public bool GetIgnoreTempModifiersFromSource()
    {
        return ignoreTemporaryModifiersFromSource;
    }

    public Team.Type GetTargetTeamType()
    {
        return targetTeamType;
    }
    
    /// <summary>
    /// Resolves the stored subtype name through SubtypeManager on every call; nothing is cached.
    /// </summary>
    public SubtypeData GetTargetCharacterSubtype()
    {
        return SubtypeManager.GetSubtypeData(targetCharacterSubtype);
    }
    
    public CardType GetTargetCardType()
    {
        return targetCardType;
    }

    public CardSelectionMode GetTargetCardSelectionMode()
    {
        return targetCardSelectionMode;
    }

    public VfxAtLoc GetAppliedVFX()
    {
        return appliedVFX;
    }

    public VfxAtLoc GetAppliedToSelfVFX()
    {
        return appliedToSelfVFX;
    }

    public CharacterUI.Anim GetAnimToPlay()
    {
        return animToPlay;
    }

    public bool GetUseIntRange()
    {
        return useIntRange;
    }

    /// <summary>
    /// Each call rolls again with the Rewards RNG between paramMinInt and paramMaxInt, multiplies
    /// by paramMultiplier and floors. Example: min 2, max 5, multiplier 1.5 and a roll of 3 give
    /// floor(4.5) = 4. Whether the max itself can be rolled is decided by RandomManager.Range.
    /// Without useIntRange, paramInt is returned unchanged.
    /// </summary>
    public int GetIntInRange()
    {
        if (useIntRange)
        {
            return Mathf.FloorToInt(paramMultiplier * RandomManager.Range(paramMinInt, paramMaxInt, RngId.Rewards));
        }

        return paramInt;
    }

    public bool GetShouldTest()
    {
        return shouldTest;
    }

    public string ToStringIntOrIntRange(bool absoluteValue = false, int additional = 0)
    {
        if (useIntRange)
        {
            return ToStringParamIntRange(absoluteValue, additional);
        }
        return ToStringParamInt(absoluteValue, additional);
    }

    /// <summary>
    /// additional is added before the absolute value is taken. Example: paramInt -3 with additional
    /// 1 gives "-2", or "2" with absoluteValue.
    /// </summary>
    public string ToStringParamInt(bool absoluteValue = false, int additional = 0)
    {
        if (absoluteValue)
        {
            return Mathf.Abs(paramInt + additional).ToString();
        }

        return (paramInt + additional).ToString();
    }

    /// <summary>
    /// additional is added before scaling, and the multiplier applies here although
    /// ToStringParamInt ignores it. Example: min 2, max 4, additional 1 and multiplier 1.5 give
    /// floor(4.5) = 4 and floor(7.5) = 7, shown as "4-7". With absoluteValue, each end is made
    /// positive separately.
    /// </summary>
    public string ToStringParamIntRange(bool absoluteValue = false, int additional = 0)
    {
        int paramMinIntScaled = Mathf.FloorToInt(paramMultiplier * (paramMinInt + additional));
        int paramMaxIntScaled = Mathf.FloorToInt(paramMultiplier * (paramMaxInt + additional));
        if (absoluteValue)
        {
            return $"{Mathf.Abs(paramMinIntScaled)}-{Mathf.Abs(paramMaxIntScaled)}";
        }

        return $"{paramMinIntScaled}-{paramMaxIntScaled}";
    }

    public int GetParamInt()
    {
        return paramInt;
    }

    /// <summary>
    /// Returns the same raw field as GetParamInt. The min and max pairs below work the same way.
    /// </summary>
    public int GetUnmodifiedParamInt()
    {
        return paramInt;
    }

    public int GetAdditionalParamInt()
    {
        return additionalParamInt;
    }

    public int GetParamMinInt()
    {
        return paramMinInt;
    }

    public int GetUnmodifiedParamMinInt()
    {
        return paramMinInt;
    }

    public int GetParamMaxInt()
    {
        return paramMaxInt;
    }

    public int GetUnmodifiedParamMaxInt()
    {
        return paramMaxInt;
    }

    public float GetParamMultiplier()
    {
        return paramMultiplier;
    }

    public bool GetUseStatusEffectStackMultiplier()
    {
        return useStatusEffectStackMultiplier;
    }

    public string GetStatusEffectStackMultiplier()
    {
        return statusEffectStackMultiplier;
    }
    
    public string GetParamStr()
    {
        return paramStr;
    }

    public bool GetParamBool()
    {
        return paramBool;
    }

    public SubtypeData GetParamSubtype()
    {
        return SubtypeManager.GetSubtypeData(paramSubtype);
    }

    public CharacterTriggerData.Trigger GetParamTrigger()
    {
        return paramTrigger;
    }

    public CharacterData GetParamCharacterData()
    {
        return paramCharacterData;
    }

    public CharacterData GetParamAdditionalCharacterData()
    {
        return paramAdditionalCharacterData;
    }

    public List<CharacterData> GetParamCharacterDataPool()
    {
        return paramCharacterDataPool;
    }

    public RoomData GetParamRoomData()
    {
        return paramRoomData;
    }

    public CardPool GetParamCardPool()
    {
        return paramCardPool;
    }

    public CardUpgradeMaskData GetParamCardFilter()
    {
        return paramCardFilter;
    }

    /// <summary>
    /// Returns the stored array itself, not a copy, so changes to its entries change this effect
    /// data. Use the Modified variant for a copy.
    /// </summary>
    public StatusEffectStackData[] GetParamStatusEffectStackData()
    {
        return GetParamStatusEffects();
    }

    /// <summary>
    /// Copies every stack first, so relic adjustments never touch the stored stacks. When a relic
    /// manager is given, each copy's count is replaced by the relic-modified count for onCharacter.
    /// With a null relicManager the result is plain copies.
    /// </summary>
    public StatusEffectStackData[] GetParamStatusEffectStackDataModified(RelicManager relicManager, CharacterState onCharacter, bool includeAdders = true)
    {
        var statusEffectStackData = new StatusEffectStackData[paramStatusEffects.Length];
        for (int i = 0; i < paramStatusEffects.Length; i++)
        {
            statusEffectStackData[i] = paramStatusEffects[i].Copy();
        }
        
        if (relicManager != null)
        {
            foreach(var item in statusEffectStackData)
            {
                item.count = relicManager.GetStatusEffectStacksModifiedByRelics(item, onCharacter, null, includeAdders);
            }
        }
        
        return statusEffectStackData;
    }

    public StatusEffectStackData[] GetParamStatusEffects()
    {
        return paramStatusEffects;
    }

    public CardUpgradeData GetParamCardUpgradeData()
    {
        return paramCardUpgradeData;
    }

    public int GetParamStatusEffectsCount()
    {
        return paramStatusEffects.Length;
    }

    public void CollectReferencedCards(ICollection<CardData> collected)
    {
        List<CardData> cards = null;
        // The foreach below needs GetFilteredCardListFromPool to assign a list through the ref
        // argument, since cards starts as null. Duplicate handling is left to the collected
        // collection.
        CardEffectState.GetFilteredCardListFromPool(paramCardPool, paramCardFilter, null, ref cards);
        foreach (CardData card in cards)
        {
            collected.Add(card);
        }
    }

    /// <summary>
    /// Adds the main and additional characters only when they are set, then every pool entry as
    /// stored. An unset pool adds nothing.
    /// </summary>
    public void CollectReferencedCharacters(ICollection<CharacterData> collected)
    {
        if (paramCharacterData != null)
        {
            collected.Add(paramCharacterData);
        }

        if (paramAdditionalCharacterData != null)
        {
            collected.Add(paramAdditionalCharacterData);
        }
        
        if (paramCharacterDataPool != null)
        {
            foreach (CharacterData character in paramCharacterDataPool)
            {
                collected.Add(character);
            }
        }
    }

    public Vector3 GetParamTimingDelays()
    {
        return paramTimingDelays;
    }

    public bool GetHideTooltip()
    {
        return hideTooltip;
    }

    public AdditionalTooltipData[] GetAdditionalTooltips()
    {
        return additionalTooltips;
    }
    
    public CardData GetGeneratedCardDataForTooltip()
    {
        // Only a pool with exactly one card gives a tooltip card. A missing pool, an empty pool or
        // one with several cards returns null.
        if(paramCardPool != null && paramCardPool.GetNumCards() == 1)
        {
            return paramCardPool.GetCardAtIndex(0);
        }

        return null;
    }

    // DeckViewer cheat
    public void Cheat_SetTargetMode(TargetMode targetMode)
    {
        // Overwrites the serialized target mode on this instance.
        this.targetMode = targetMode;
    }
}

/// <summary>
/// Plain serialized data with no behaviour of its own. style defaults to Keyword, and every other
/// field takes its type's default.
/// </summary>
[Serializable]
public class AdditionalTooltipData
{
    public TooltipDesigner.TooltipDesignType style = TooltipDesigner.TooltipDesignType.Keyword;
    [LocalizedTextKey]
    public string titleKey;
    [LocalizedTextKey]
    public string descriptionKey;
    [Tooltip("Optionally, display a status effect for this tooltip instead of a custom title and description. Style will be ignored as well.")]
    public bool isStatusTooltip;
    public string statusId;
    public bool isTriggerTooltip;
    public CharacterTriggerData.Trigger trigger;
    public bool isTipTooltip;
}
