/*
 * Holds the runtime copy of one card effect's configuration, together with the effect object that
 * acts on it. Setup reads the effect data's settings and creates the effect class named by that
 * data. It then hands itself to that effect's own Setup, and the effect reads targets, parameters
 * and tooltips back through the getters here. Integer parameters pass through card modifiers or
 * gold adjustment when read, while the Unmodified getters return stored values. The setters and
 * IncrementIntOrIntRange change this copy after setup without writing back to the effect data.
 */
using LansaLix.Loading;
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix.Logging;
using UnityEngine;

public sealed class CardEffectState : ICardEffectDataOrState
{
    /// <summary>
    /// Effect instance created in Setup from the data's state name; text, tooltip, random-target
    /// and VFX target queries are forwarded to it.
    /// </summary>
    private ICardEffect cardEffect;

    public SaveManager SaveManager { get; private set; }
		
    private TargetMode targetMode;

    private List<string> targetModeStatusEffectsFilter;

    private CardEffectData.HealthFilter targetModeHealthFilter;

    private bool targetIgnoreBosses;

    private bool filterBasedOnMainSubClass;

    private bool copyModifiersFromSource;

    private bool ignoreTemporaryModifiersFromSource;

    private Team.Type targetTeamValue;

    private SubtypeData targetCharacterSubtype;

    private CardType targetCardType;

    private CardEffectData.CardSelectionMode targetCardSelectionMode;

    private VfxAtLoc appliedVFX;

    private bool shouldTest;

    private bool useIntRange;

    /// <summary>
    /// Not read from the effect data in Setup; only SetShouldOverrideTriggerUI changes it.
    /// </summary>
    private bool shouldOverrideTriggerUI;

		/// <summary>
		/// When useIntRange is off, paramInt is the value used. When it is on, min and max bound a
		/// random roll, and paramMultiplier scales only that roll and the range text.
		/// </summary>
		private int paramInt;
		private int additionalParamInt;
    private int paramMinInt;
    private int paramMaxInt;
    private float paramMultiplier;

    private bool useStatusEffectStackMultiplier;
    private string statusEffectStackMultiplier;

    private string paramStr;

    private bool paramBool;

    private SubtypeData paramSubtype;

    private CharacterTriggerData.Trigger paramTrigger;

    private CharacterData paramCharacterData;
    private CharacterData paramAdditionalCharacterData;

    private List<CharacterData> paramCharacterDataPool = new List<CharacterData>();

    private RoomData paramRoomData;

    private CardPool paramCardPool;

    private CardUpgradeMaskData paramCardFilter;

    private StatusEffectStackData[] paramStatusEffects;

    private CardUpgradeData paramCardUpgradeData;

    private CardEffectData sourceCardEffectData;

    private CardState cardState;

    /// <summary>
    /// Delay per game speed, rebuilt in Setup from the x, y and z parts of the effect data's timing
    /// vector.
    /// </summary>
    private Dictionary<SaveManager.GameSpeed, float> timingDelays = new Dictionary<SaveManager.GameSpeed, float>();

    /// <summary>
    /// Setup fixes this to Monsters whenever a card state is given; otherwise the team-taking Setup
    /// overload supplies it.
    /// </summary>
    private Team.Type sourceTeamValue;
    
    /// <summary>
    /// One-way flag: SetIgnoreDropLocation sets it and nothing here clears it.
    /// </summary>
    private bool willIgnoreDropLocation;

    private bool hideTooltip;
    private List<AdditionalTooltipData> additionalTooltips;

    /// <summary>
    /// Built lazily by GetGeneratedCardStateForTooltip and reused afterwards.
    /// </summary>
    private CardState generatedCardStateForTooltip;

    /// <summary>
    /// Must run before the getters are used. It fills every field from the data and calls the
    /// effect's Setup last, so the effect sees a fully populated state.
    /// </summary>
    public void Setup(CardEffectData cardEffectData, CardState sourceCardState, SaveManager saveManager = null)
    {
        SaveManager = saveManager;
        sourceCardEffectData = cardEffectData;
        cardState = sourceCardState;
        if (cardState != null)
        {
            // The team-taking overload passes a null card state, so the team it stored before
            // calling here is not overwritten by this branch.
            sourceTeamValue = Team.Type.Monsters; 
            Log.Verbose(LogGroups.Gameplay, "Running CardEffectState.Setup for card " + cardState.GetAssetName());
        }
        // Type.GetType resolves the name the data returns. Activator.CreateInstance needs a public
        // parameterless constructor on that type, and the cast requires the type to implement
        // ICardEffect.
        Type type = Type.GetType(cardEffectData.GetEffectStateName());
        cardEffect = (ICardEffect)Activator.CreateInstance(type);

        targetMode = cardEffectData.GetTargetMode();
        // Copied into a new list, so later changes to this state's list do not reach the list the
        // data returned.
        targetModeStatusEffectsFilter = new List<string>(cardEffectData.GetTargetModeStatusEffectsFilter());
        targetModeHealthFilter = cardEffectData.GetTargetModeHealthFilter();
        targetIgnoreBosses = cardEffectData.GetTargetIgnoreBosses();
        filterBasedOnMainSubClass = cardEffectData.GetFilterBasedOnMainSubClass();
        copyModifiersFromSource = cardEffectData.GetCopyModifiersFromSource();
        ignoreTemporaryModifiersFromSource = cardEffectData.GetIgnoreTempModifiersFromSource();
        targetTeamValue = cardEffectData.GetTargetTeamType();
        targetCharacterSubtype = cardEffectData.GetTargetCharacterSubtype();
        targetCardType = cardEffectData.GetTargetCardType();
        targetCardSelectionMode = cardEffectData.GetTargetCardSelectionMode();
        appliedVFX = cardEffectData.GetAppliedVFX();
        shouldTest = cardEffectData.GetShouldTest();

        // int values
        useIntRange = cardEffectData.GetUseIntRange();
        paramInt = cardEffectData.GetParamInt();
				additionalParamInt = cardEffectData.GetAdditionalParamInt();
        paramMinInt = cardEffectData.GetParamMinInt();
        paramMaxInt = cardEffectData.GetParamMaxInt();
        paramMultiplier = cardEffectData.GetParamMultiplier();

        useStatusEffectStackMultiplier = cardEffectData.GetUseStatusEffectStackMultiplier();
        statusEffectStackMultiplier = cardEffectData.GetStatusEffectStackMultiplier();

        // other stuff
        paramStr = cardEffectData.GetParamStr();

        paramBool = cardEffectData.GetParamBool();

        paramSubtype = cardEffectData.GetParamSubtype();

        paramTrigger = cardEffectData.GetParamTrigger();

        paramCharacterData = cardEffectData.GetParamCharacterData();
        paramAdditionalCharacterData = cardEffectData.GetParamAdditionalCharacterData();
        // A missing pool becomes an empty list, so GetParamCharacterDataPool does not return null
        // after Setup.
        if (cardEffectData.GetParamCharacterDataPool() != null)
        {
            paramCharacterDataPool = new List<CharacterData>(cardEffectData.GetParamCharacterDataPool());
        }
        else
        {
            paramCharacterDataPool = new List<CharacterData>();
        }

        paramRoomData = cardEffectData.GetParamRoomData();

        paramCardPool = cardEffectData.GetParamCardPool();

        paramCardFilter = cardEffectData.GetParamCardFilter();

        paramStatusEffects = cardEffectData.GetParamStatusEffects();
        paramCardUpgradeData = cardEffectData.GetParamCardUpgradeData();

        // For example, a vector of (0.5, 0.25, 0.1) gives 0.5 at Normal, 0.25 at Fast and 0.1 at
        // Ultra.
        Vector3 timingDelayVector = cardEffectData.GetParamTimingDelays();
        timingDelays = new Dictionary<SaveManager.GameSpeed, float>()
        {
            {SaveManager.GameSpeed.Normal, timingDelayVector.x},
            {SaveManager.GameSpeed.Fast, timingDelayVector.y},
            {SaveManager.GameSpeed.Ultra, timingDelayVector.z}
        };

        hideTooltip = cardEffectData.GetHideTooltip();
        additionalTooltips = new List<AdditionalTooltipData>();
        foreach (AdditionalTooltipData additionalTooltip in cardEffectData.GetAdditionalTooltips())
        {
            additionalTooltips.Add(additionalTooltip);
        }

        // Runs after every field is assigned, because the effect reads its configuration through
        // this state.
        cardEffect.Setup(this);
    }

	// Use when CardState not available
    public void Setup(CardEffectData cardEffectData, Team.Type sourceTeamType, SaveManager saveManager)
    {
        // Set before delegating. The other Setup overwrites it only when a card state is given,
        // and here the card state is always null.
        this.sourceTeamValue = sourceTeamType;
        Setup(cardEffectData, null, saveManager);
    }

    public ICardEffect GetCardEffect()
    {
        return cardEffect;
    }

    public TargetMode GetTargetMode()
    {
        return targetMode;
    }

    /// <summary>
    /// Changes only this state; the effect data keeps its own target mode.
    /// </summary>
    public void SetTargetMode( TargetMode mode)
    {
        targetMode = mode;
    }

    public List<string> GetTargetModeStatusEffectsFilter()
    {
        return targetModeStatusEffectsFilter;
    }

    public CardEffectData.HealthFilter GetTargetModeHealthFilter()
    {
        return targetModeHealthFilter;
    }
    
    public void SetTargetIgnoreBosses(bool ignoreBosses)
    {
        targetIgnoreBosses = ignoreBosses;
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

    public void SetTargetTeamType(Team.Type targetTeamType)
    {
        targetTeamValue = targetTeamType;
    }

    public SubtypeData GetTargetCharacterSubtype()
    {
        return targetCharacterSubtype;
    }

    public Team.Type GetTargetTeamType()
    {
        return targetTeamValue;
    }

    public CardType GetTargetCardType()
    {
        return targetCardType;
    }

    public CardEffectData.CardSelectionMode GetTargetCardSelectionMode()
    {
        return targetCardSelectionMode;
    }

    public VfxAtLoc GetAppliedVFX()
    {
        return appliedVFX;
    }

    public Team.Type GetSourceTeamType()
    {
        return sourceTeamValue;
    }

    public bool GetShouldTest()
    {
        return shouldTest;
    }

    public bool GetUseIntRange()
    {
        return useIntRange;
    }

    /// <summary>
    /// In range mode, rolls between the modified min and max, scales by paramMultiplier and floors:
    /// a multiplier of 1.5 and a roll of 3 give floor(4.5) = 4. Without a range, the modified
    /// paramInt is returned with no multiplier. Each call draws a new value using RngId.Battle.
    /// </summary>
    public int GetIntInRange()
    {
        if (useIntRange)
        {
            return Mathf.FloorToInt(paramMultiplier * RandomManager.Range(GetParamMinInt(), GetParamMaxInt(), RngId.Battle));
        }

        return GetParamInt();
    }

    /// <summary>
    /// Same path as GetIntInRange but from the stored bounds or value, so card modifiers and gold
    /// adjustment are skipped; the multiplier still applies in range mode.
    /// </summary>
    public int GetUnmodifiedIntInRange()
    {
        if (useIntRange)
        {
            return Mathf.FloorToInt(paramMultiplier * RandomManager.Range(GetUnmodifiedParamMinInt(), GetUnmodifiedParamMaxInt(), RngId.Battle));
        }

        return GetUnmodifiedParamInt();
    }

    /// <summary>
    /// In range mode, both bounds shift by the same amount, keeping the spread: 2-5 incremented by
    /// 3 becomes 5-8.
    /// </summary>
    public void IncrementIntOrIntRange(int incrementAmount)
    {
        if (useIntRange)
        {
            paramMinInt += incrementAmount;
            paramMaxInt += incrementAmount;
        }
        else
        {
            paramInt += incrementAmount;
        }
    }

    /// <summary>
    /// Applies modifiers by effect type. Damage and heal effects go through the parent card's
    /// permanent modifiers and then its temporary ones, with each pass taking the previous result.
    /// Gold rewards use the save manager's adjustment. Any other effect returns the value
    /// unchanged.
    /// </summary>
    private int GetModifiedParam(int startingParam)
    {
        CardStateModifiers parentCardStateModifiers = null;
        CardStateModifiers temporaryCardStateModifiers = null;
        // With no parent card state, both modifier sets stay null and are still passed to
        // GetUpgradedStatValue.
        if (GetParentCardState() != null)
        {
            parentCardStateModifiers = GetParentCardState().GetCardStateModifiers();
            temporaryCardStateModifiers = GetParentCardState().GetTemporaryCardStateModifiers();
        }

        if (cardEffect is CardEffectDamage)
        {
            startingParam = CardStateModifiers.GetUpgradedStatValue(startingParam, CardStateModifiers.StatType.Damage, parentCardStateModifiers);
            startingParam = CardStateModifiers.GetUpgradedStatValue(startingParam, CardStateModifiers.StatType.Damage, temporaryCardStateModifiers);    
        }
        else if (cardEffect is CardEffectHeal)
        {
            startingParam = CardStateModifiers.GetUpgradedStatValue(startingParam, CardStateModifiers.StatType.Heal, parentCardStateModifiers);
            startingParam = CardStateModifiers.GetUpgradedStatValue(startingParam, CardStateModifiers.StatType.Heal, temporaryCardStateModifiers);    
        }
        else if (cardEffect is CardEffectRewardGold)
        {
            // Without a save manager, the unadjusted amount is returned after a warning.
            if (SaveManager == null)
            {
                Log.Warning(LogGroups.Gameplay, "Save manager not setup on CardEffectRewardGold, card effect might not show right reward amount.");
            }
            else
            {
                startingParam = SaveManager.GetAdjustedGoldAmount(startingParam, true);
            }
        }

        return startingParam;
    }
    
    public int GetParamInt()
    {
        return GetModifiedParam(paramInt);
    }

    public int GetUnmodifiedParamInt()
    {
        return paramInt;
    }
		
		/// <summary>
		/// Returned as stored; unlike the main int parameter, it gets no modifiers.
		/// </summary>
		public int GetAdditionalParamInt()
		{
			return additionalParamInt;
		}

    public int GetParamMinInt()
    {
        return GetModifiedParam(paramMinInt);
    }

    public int GetUnmodifiedParamMinInt()
    {
        return paramMinInt;
    }

    public int GetParamMaxInt()
    {
        return GetModifiedParam(paramMaxInt);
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

    public void SetParamInt( int value )
    {
        paramInt = value;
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
        return paramSubtype;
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

    public bool GetFilteredCardListFromPool(RelicManager relicManager, ref List<CardData> toProcessCards)
    {
        return GetFilteredCardListFromPool(paramCardPool, paramCardFilter, relicManager, ref toProcessCards);
    }

    /// <summary>
    /// Appends to the given list rather than clearing it, and replaces a null list with a new one.
    /// With no filter, every card in the pool is added. The result is true when the list holds any
    /// card, including entries it held before the call, so a null pool still returns true for a
    /// non-empty incoming list.
    /// </summary>
    public static bool GetFilteredCardListFromPool(CardPool paramCardPool, CardUpgradeMaskData paramCardFilter, RelicManager relicManager, ref List<CardData> toProcessCards)
    {
        toProcessCards = toProcessCards ?? new List<CardData>();
        if (paramCardPool != null)
        {
            for (int index = 0; index < paramCardPool.GetNumCards(); index++)
            {
                CardData cardAtIndex = paramCardPool.GetCardAtIndex(index); 
                if (paramCardFilter == null)
                {
                    toProcessCards.Add(cardAtIndex);
                }
                else if (paramCardFilter.FilterCard(cardAtIndex, relicManager))
                {
                    toProcessCards.Add(cardAtIndex);
                }
            }
        }

        return toProcessCards.Count > 0;
    }

    /// <summary>
    /// Treats a missing array as zero configured status effects.
    /// </summary>
    public int GetParamStatusEffectsCount()
    {
        if (paramStatusEffects == null)
        {
            return 0;
        }
        return paramStatusEffects.Length;
    }

    public CardState GetParentCardState()
    {
        return cardState;
    }
		
    public StatusEffectStackData[] GetParamStatusEffectStackData()
    {
        return paramStatusEffects;
    }

    /// <summary>
    /// Builds a new array of Copy() results and rewrites their counts. Each trait of the parent
    /// card adjusts every stack in turn, with each trait seeing the count the previous one left.
    /// Relics then adjust the counts when a relic manager is given. The array held in
    /// paramStatusEffects is not replaced.
    /// </summary>
    public StatusEffectStackData[] GetParamStatusEffectStackDataModified(RelicManager relicManager, CharacterState onCharacter, bool includeAdders = true)
    {
        StatusEffectStackData[] paramStatusEffectStackDataModified = new StatusEffectStackData[paramStatusEffects.Length];
        for (int index = 0; index < paramStatusEffects.Length; index++)
        {
            paramStatusEffectStackDataModified[index] = paramStatusEffects[index].Copy();
        }
        if (cardState != null)
        {
            foreach (CardTraitState modifdiersStack in cardState.GetTraitStates())
            {
                foreach (StatusEffectStackData modifiedStack in paramStatusEffectStackDataModified)
                {
                    modifiedStack.count = modifdiersStack.GetModifiedStatusEffectStacks(modifiedStack);
                }
            }
        }
        if (relicManager != null)
        {
            foreach (StatusEffectStackData modifiedStack2 in paramStatusEffectStackDataModified)
            {
                modifiedStack2.count = relicManager.GetStatusEffectStacksModifiedByRelics(modifiedStack2, onCharacter, null, includeAdders);
            }
        }
        return paramStatusEffectStackDataModified;
    }

    /// <summary>
    /// Valid only when exactly one status effect is configured; any other count logs an error and
    /// returns null.
    /// </summary>
    public StatusEffectStackData GetParamStatusStack()
    {
        if (paramStatusEffects.Length != 1)
        {
            Log.Error(LogGroups.Gameplay, "Improper use of accessing status ID, there are multiple param status IDs.");
            return null;
        }
        return paramStatusEffects[0];
    }

    public CardUpgradeData GetParamCardUpgradeData()
    {
        return paramCardUpgradeData;
    }

    /// <summary>
    /// Sprite of the character parameter, or null when none is set.
    /// </summary>
    public Sprite GetSprite()
    {
        if (paramCharacterData != null)
        {
            return paramCharacterData.GetSprite();
        }
        return null;
    }

    /// <summary>
    /// The range branch shows modified, multiplied bounds, while the single-value branch shows the
    /// stored paramInt.
    /// </summary>
    public string ToStringIntOrIntRange(bool absoluteValue = false)
    {
        if (useIntRange)
        {
            return ToStringParamIntRange(absoluteValue);
        }

        return ToStringParamInt(absoluteValue);
    }

    /// <summary>
    /// Uses the stored paramInt, not the modified value from GetParamInt; with absoluteValue set,
    /// -3 is shown as 3.
    /// </summary>
    public string ToStringParamInt(bool absoluteValue = false)
    {
        if (absoluteValue)
        {
            return Mathf.Abs(paramInt).ToString();
        }
        return paramInt.ToString();
    }
    /// <summary>
    /// Scales and floors the modified bounds the same way a roll would be: with no modifiers, min
    /// 2, max 5 and multiplier 2 give "4-10".
    /// </summary>
    public string ToStringParamIntRange(bool absoluteValue = false)
    {
        int paramMinInt = Mathf.FloorToInt(paramMultiplier * GetParamMinInt());
        int paramMaxInt = Mathf.FloorToInt(paramMultiplier * GetParamMaxInt());
        if (absoluteValue)
        {
            return $"{Mathf.Abs(paramMinInt)}-{Mathf.Abs(paramMaxInt)}";
        }
        return $"{paramMinInt}-{paramMaxInt}";
    }

    /// <summary>
    /// A character parameter that can attack takes precedence, and its damage is clamped to zero or
    /// more. Otherwise, damage effects return GetIntInRange, which rolls anew in range mode. Every
    /// other case yields 0.
    /// </summary>
    public float GetDamage()
    {
        if (paramCharacterData != null && paramCharacterData.GetCanAttack())
        {
            return Mathf.Max(paramCharacterData.GetAttackDamage(), 0);
        }

        if (cardEffect is CardEffectDamage)
        {
            return GetIntInRange();
        }

        return 0;
    }

    public CardEffectData GetSourceCardEffectData()
    {
        return sourceCardEffectData;
    }

    public bool GetShouldOverrideTriggerUI()
    {
        return shouldOverrideTriggerUI;
    }

    public void SetShouldOverrideTriggerUI(bool value)
    {
        shouldOverrideTriggerUI = value;
    }

    /// <summary>
    /// Matches by type name, so only the enchant and despawn-character effect names return true.
    /// </summary>
    public static bool ShouldOverrideTriggerUI(string cardEffectName)
    {
        return cardEffectName == typeof(CardEffectEnchant).Name || cardEffectName == typeof(CardEffectDespawnCharacter).Name;
    }

    public string GetCardText(RelicManager relicManager = null)
    {
        return cardEffect.GetCardText(this, relicManager);
    }

    public string GetDescriptionAsTrait()
    {
        return cardEffect.GetDescriptionAsTrait(this);
    }

    public void GetTooltipsStatusList(ref List<string> outStatusIdList)
    {
        cardEffect.GetTooltipsStatusList(this, ref outStatusIdList);
    }

    public void SetIgnoreDropLocation()
    {
        willIgnoreDropLocation = true;
    }

    public bool GetIgnoreDropLocation()
    {
        return willIgnoreDropLocation;
    }

    /// <summary>
    /// Speeds missing from the map yield a delay of 0.
    /// </summary>
    public float GetTimingDelay(SaveManager.GameSpeed gameSpeed)
    {
        bool timingDelayExists = timingDelays.TryGetValue(gameSpeed, out float gameSpeedTimingDelay);
        return timingDelayExists ? gameSpeedTimingDelay : 0f;
    }

    public bool GetHideTooltip()
    {
        return hideTooltip;
    }
    
    public List<AdditionalTooltipData> GetAdditionalTooltips()
    {
        return additionalTooltips;
    }

    /// <summary>
    /// Only a pool of exactly one card qualifies, and that card is skipped when its ID equals the
    /// parent card's ID. With no parent card, cardState?.GetID() is null and the ID is compared
    /// against null.
    /// </summary>
    public CardData GetGeneratedCardDataForTooltip()
    {
        if (paramCardPool != null && paramCardPool.GetNumCards() == 1)
        {
            CardData generatedCardData = paramCardPool.GetCardAtIndex(0);
            if (generatedCardData.GetID() != cardState?.GetID())
            {
                return generatedCardData;
            }
        }

        return null;
    }

    /// <summary>
    /// Created once and cached. While no card qualifies, the field stays null and the lookup
    /// repeats on each call.
    /// </summary>
    public CardState GetGeneratedCardStateForTooltip()
    {
        if (generatedCardStateForTooltip == null)
        {
            CardData cardData = GetGeneratedCardDataForTooltip();
            if (cardData != null)
            {
                generatedCardStateForTooltip = new CardState(cardData, null, null, true);
            }
        }

        return generatedCardStateForTooltip;
    }

    public bool HasRandomTarget(CombatManager combatManager)
    {
        return cardEffect.HasRandomTarget(this, combatManager);
    }

    /// <summary>
    /// Preview mode shows nothing and returns false. Otherwise, the self VFX is shown on selfTarget
    /// when present, without affecting the result. Character-located VFX plays on each target that
    /// passes the effect's TestEffectOnTarget. Room-located VFX is used only when the character
    /// case does not apply.
    /// </summary>
    public bool PlayEffectVfx(CardEffectParams cardEffectParams, RoomState roomState, LansaLix.GameVFXManager vfxManager, bool previewMode)
    {
        if (previewMode) return false;

	    VfxAtLoc selfVFX = this.sourceCardEffectData.GetAppliedToSelfVFX();
	    cardEffectParams.selfTarget?.GetCharacterUI().ShowEffectVFX(cardEffectParams.selfTarget, selfVFX);

	    VfxAtLoc vfx = this.GetAppliedVFX();
	    bool played = false;
	    
	    if (vfx != null && vfx.GetSpawnLocation().HasAttributes(VfxAtLoc.LocAttr.Character) && cardEffectParams.targets != null)
	    {
		    foreach (CharacterState cardEffectParamsTarget in cardEffectParams.targets)
		    {
			    bool targetTest = this.cardEffect.TestEffectOnTarget(this, cardEffectParams, cardEffectParamsTarget);
			    if (!targetTest)
				    continue;

			    bool isPlayed = cardEffectParamsTarget.GetCharacterUI().ShowEffectVFX(cardEffectParamsTarget, vfx);
			    // The OR keeps the result true once any target has shown the effect.
			    played |= isPlayed;
		    }
	    }
	    else if (vfx != null && vfx.GetSpawnLocation().HasAttributes(VfxAtLoc.LocAttr.Room) && roomState != null)
	    {
		    played = roomState.ShowEffectVFX(vfxManager, vfx);
	    }

	    return played;
    }
}
