/*
 * Base class for runtime card traits. Setup copies a CardTraitData's name and parameters into
 * fields and binds the trait to its card; until it runs, the getters and StatValueData return
 * default field values. The virtual hooks return neutral results by default: the input amount for
 * damage, heal and cost; true for playability; zero extra stacks; empty text; and coroutines that
 * end at once. Subclasses override only the hooks they need.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public abstract class CardTraitState : ICardTraitDataOrState
{
	public struct ApplyingDamageParameters 
	{
		public int damage;
		public Damage.Type damageType;
		public CharacterState targetCharacter;
		public CharacterState attacker;
		public CardState damageSourceCard;
		public CombatManager combatManager;

        /// <summary>
        /// Builds a debug string with Unity's JsonUtility from the struct's fields.
        /// </summary>
        public override string ToString()
        {
			return JsonUtility.ToJson( this );
        }
    }
    
    public struct ApplyingHealParameters
    {
    	public int healAmount;
		public CombatManager combatManager;
    }

	/// <summary>
	/// The source data is kept for GetCardTraitData. The fields below are copied from it in Setup,
	/// so SetParamInt here does not change the data's paramInt, while the status effect array is
	/// shared with it.
	/// </summary>
	private CardTraitData cardTraitData;
    private string name;
    private CardStatistics.TrackedValueType paramTrackedValue;
    private CardStatistics.CardTypeTarget paramCardType;
    private CardStatistics.EntryDuration paramEntryDuration;
    private SubtypeData paramSubtype;
    private StatusEffectStackData[] paramStatusEffects;
    private Team.Type paramTeamType;
    private int paramInt;
    private float paramFloat;
	private bool paramUseScalingParams;
	private bool traitIsRemovable;
	private CardData paramCardData;
	private CardTraitData.StackMode stackMode;

	private CardState associatedCard;
	private bool isTemporaryReplacement;

    /// <summary>
    /// Builds a new StatValueData from the current getters on every access, with forPreviewText set
    /// to false.
    /// </summary>
    protected CardStatistics.StatValueData StatValueData
    {
        get
        {
            return new CardStatistics.StatValueData()
            {
                cardState = GetCard(),
                trackedValue = GetParamTrackedValue(),
                entryDuration = GetParamEntryDuration(),
                cardTypeTarget = GetParamCardType(),
                paramSubtype = GetParamSubtype(),
                paramStatusEffects = GetParamStatusEffects(),
                paramTeamType = GetParamTeamType(),
                forPreviewText = false
            };
        }
    }

	public void Setup(CardTraitData traitData, CardState associatedCard, bool isTemporaryReplacement = false )
	{
		this.cardTraitData = traitData;
        this.name = this.cardTraitData.GetTraitStateName();
        this.paramStatusEffects = traitData.GetParamStatusEffects();
        this.paramTeamType = traitData.GetParamTeamType();
        this.paramFloat = traitData.GetParamFloat();
        this.paramTrackedValue = traitData.GetParamTrackedValue();
        this.paramCardType = traitData.GetParamCardType();
        this.paramEntryDuration = traitData.GetParamEntryDuration();
        this.paramInt = traitData.GetParamInt();
        // The subtype is resolved once here, so later changes to the data's subtype key are not
        // seen by this state.
        this.paramSubtype = traitData.GetParamSubtype();
		this.paramUseScalingParams = traitData.GetUseScalingParams();
		this.traitIsRemovable = traitData.GetTraitIsRemovable();
		this.paramCardData = traitData.GetCardDataParam();
		this.stackMode = traitData.GetStackMode();

		this.associatedCard = associatedCard;
		this.isTemporaryReplacement = isTemporaryReplacement;
	}
	
	public virtual void OnTraitAdded(CardState cardState, CardManager cardManager)
    {
    }

	public virtual void OnPreOpeningHand(CardState thisCard, CardManager cardManager, PlayerManager playerManager )
    {
    }

	public virtual void OnPreDrawingHand(CardState thisCard, CardManager cardManager, PlayerManager playerManager, MonsterManager monsterManager)
	{
	}

	public virtual int OnDrawingHand( CardState thisCard, CardManager cardManager, PlayerManager playerManager, MonsterManager monsterManager )
    {
        return 0;
    }
    
    public virtual void OnCardDrawn(CardState thisCard, CardManager cardManager, PlayerManager playerManager, MonsterManager monsterManager)
    {
    }

	public virtual void OnTraitUpdated(CardState thisCard, CardManager cardManager)
	{
	}

    public virtual IEnumerator OnCardDiscarded( CardManager.DiscardCardParams discardCardParams, CardManager cardManager, RelicManager relicManager, CombatManager combatManager, RoomManager roomManager, SaveManager saveManager )
    {
        yield break;
    }

    public virtual IEnumerator OnPreCardPlayed( CardState cardState, CardManager cardManager, RoomManager roomManager, CombatManager combatManager, RelicManager relicManager )
    {
        yield break;
    }
	
	public virtual IEnumerator OnCardPlayed( CardState cardState, CardManager cardManager, RoomManager roomManager )
    {
        yield break;
    }

    public virtual bool OnCardBeingUpgraded( CardState cardState, CardState upgradingCardSource, CardManager cardManager, CardUpgradeState cardUpgradeState)
	{
		return true;
	}

	public virtual void OnTraitStateReset()
    {
    }

	// Return the number of stacks to add.
	public virtual int OnStatusEffectApplied( CharacterState affectedCharacter, CardState thisCard, CardManager cardManager, RelicManager relicManager, string statusId, int sourceStacks = 0)   
    {
        return 0;
    }

	/// <summary>
	/// ProcessStatusMultiplier multiplies by this value, so the default of returning count leaves
	/// the product unchanged.
	/// </summary>
	public virtual int GetModifiedStatusEffectStacks( StatusEffectStackData statusEffectStackData)
    {
        return statusEffectStackData.count;
    }

    public CardTraitData GetCardTraitData()
    {
        return this.cardTraitData;
    }
    
	public string GetTraitStateName()
	{
		return this.name;
	}

	public SubtypeData GetParamSubtype()
	{
		return this.paramSubtype;
	}

	public StatusEffectStackData[] GetParamStatusEffects()
	{
		return this.paramStatusEffects;
	}
	
	public Team.Type GetParamTeamType()
    {
		return this.paramTeamType;
	}

	public float GetParamFloat()
    {
		return this.paramFloat;
	}

	public int GetParamInt()
	{
		return this.paramInt;
	}

	public void SetParamInt( int setParamInt )
	{
		this.paramInt = setParamInt;
	}

	/// <summary>
	/// Card text compares this with GetParamInt to decide whether to mark the number as modified;
	/// the default returns the same value, so nothing is marked.
	/// </summary>
	public virtual int GetModifiedParamInt( SaveManager saveManager )
	{
		return this.paramInt;
	}

    public CardStatistics.TrackedValueType GetParamTrackedValue()
    {
        return this.paramTrackedValue;
    }

    public CardStatistics.CardTypeTarget	GetParamCardType()
	{
		return this.paramCardType;
	}

	public CardStatistics.EntryDuration	GetParamEntryDuration()
	{
		return this.paramEntryDuration;
	}

	public bool	GetUseScalingParams()
	{
		return this.paramUseScalingParams;
	}

	public bool	GetTraitIsRemovable()
	{
		return traitIsRemovable;
	}

	public CardData GetParamCardData()
    {
        return paramCardData;
    }

	public CardTraitData.StackMode GetStackMode()
	{
		return this.stackMode;
	}

	public CardState GetCard()
	{
		return this.associatedCard;
	}

	public bool IsTemporaryReplacement()
	{
		return this.isTemporaryReplacement;
	}

	public virtual bool IgnoreDraw()
    {
        return false;
    }

    public virtual bool GetIsPlayableFromHand(CardManager cardManager, RoomManager roomManager, out CardSelectionBehaviour.SelectionError selectionError)
    {
		selectionError = CardSelectionBehaviour.SelectionError.None;
        return true;
    }

    public virtual bool GetIsPlayableFromPlay(CardManager cardManager, RoomManager roomManager, out CardSelectionBehaviour.SelectionError selectionError)
    {
		selectionError = CardSelectionBehaviour.SelectionError.None;
        return true;	
    }

    // Damage and healing!
    public virtual int OnApplyingHeal( CardTraitState.ApplyingHealParameters healParameters )
	{
		return healParameters.healAmount;
	}

	public virtual int OnApplyingTrainHeal( CardTraitState.ApplyingHealParameters healParameters )
	{
		return healParameters.healAmount;
	}

	public virtual int OnApplyingDamage( CardTraitState.ApplyingDamageParameters damageParams )
	{
		return damageParams.damage;
	}

    // When a card state applies an upgrade to a target unit
	public virtual void OnApplyingCardUpgradeToUnit(CardState thisCard, CharacterState targetUnit, CardUpgradeState upgradeState, CardManager cardManager)
	{
	}

	public virtual int OnApplyingBuffDamageToUnit(CardManager cardManager, CardTraitState.ApplyingDamageParameters damageParams)
	{
		return damageParams.damage;
	}

	public virtual int GetMagicPowerMultiplier()
	{
		return 1;
	}

	public virtual bool GetIsDiscardable()
	{
		return true;
	}

	// Returns the cost of the card.  Can be manipulated for cards that have mulitple costs. for example, cards that have a cost per card that was discarded.
	public virtual int GetModifiedCost( int cost, CardState thisCard, CardStatistics cardStats, MonsterManager monsterManager )
    {
        return cost;
    }

	public virtual bool HasMultiWordDesc()
	{
		return false;
	}

	public virtual string GetCardText()
	{
		return string.Empty;
	}

	/// <summary>
	/// Defaults to GetCardText, which is empty unless overridden.
	/// </summary>
	public virtual string GetCardTooltipTitle()
	{
		return GetCardText();
	}

	public virtual string GetCardTooltipText()
	{
		return string.Empty;
	}

	public virtual string GetCardTooltipId()
	{
		// Defaults to the runtime class name, for example "CardTraitDummy".
		return this.GetType().Name;
	}

	public virtual void CreateAdditionalTooltips(TooltipContainer tooltipContainer)
    {
    }

	public virtual string GetCurrentEffectText(CardStatistics cardStatistics, SaveManager saveManager, RelicManager relicManager )
	{
		return string.Empty;
	}

	//////////////// Helper Functions ////////////////
	protected string LocalizeTraitKey( string key)
    {
        if ( key.HasTranslation())
        {
            string localizedText = key.Localize();            
            if (!string.IsNullOrWhiteSpace(localizedText))
            {
                return $"<b>{localizedText}</b>";
            }
        }

        return null;
    }
}
