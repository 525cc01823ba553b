/*
 * Runtime counterpart of CardTriggerEffectData. Setup copies the trigger and description key and
 * keeps a reference to the source data. It turns each nested trigger entry into a CardTriggerState
 * and each card effect into a CardEffectState bound to the source card. Like the data class it
 * implements ILocalizationEffectPower, but it reads effect parameters from the built
 * CardEffectState list. Getters return the live lists, so callers that change them change this
 * object's contents.
 */
using LansaLix.Logging;
using System.Collections.Generic;


public sealed class CardTriggerEffectState : ILocalizationEffectPower
{
	#region Members MetaData
	private CardTriggerType trigger;
	private string descriptionKey;
    private CardTriggerEffectData sourceTriggerData;
	private List<CardTriggerState> cardTriggerEffects = new List<CardTriggerState>();
	private List<CardEffectState> cardEffectStates = new List<CardEffectState>();
	#endregion

	/// <summary>
	/// Setup adds to both lists without clearing them, so a second call on the same instance keeps
	/// the earlier entries alongside the new ones.
	/// </summary>
	public void Setup(CardTriggerEffectData triggerEffectData, CardState sourceCardState, SaveManager saveManager)
	{
		Log.Verbose(LogGroups.Gameplay, $"Running CardTriggerEffectState.Setup for trigger {triggerEffectData.GetTrigger()}");

		trigger = triggerEffectData.GetTrigger();
		descriptionKey = triggerEffectData.GetDescriptionKey();
        sourceTriggerData = triggerEffectData;

		// Both lists are filled in the order of the source data lists, so index i here corresponds
		// to index i in the data.
		SetupTriggerStates(triggerEffectData.GetTriggerEffects());
		SetupEffectStates(triggerEffectData.GetCardEffects(), sourceCardState, saveManager);
	}

	private void SetupTriggerStates(List<CardTriggerData> triggerEffectsData)
	{
		foreach (CardTriggerData triggerData in triggerEffectsData)
		{
			CardTriggerState state = new CardTriggerState();
			state.Setup(triggerData);

			cardTriggerEffects.Add(state);
		}
	}

	private void SetupEffectStates(List<CardEffectData> cardEffectData, CardState sourceCardState, SaveManager saveManager)
	{
		foreach (CardEffectData effectData in cardEffectData)
		{
			CardEffectState effect = new CardEffectState();
			effect.Setup(effectData, sourceCardState, saveManager);

			cardEffectStates.Add(effect);
		}
	}

	/// <summary>
	/// This compares raw description keys, not rendered text as CardTriggerEffectData.Matches does.
	/// Data entries with equal English text but different keys are not recognized as the same here.
	/// </summary>
	public bool IsTriggerData(CardTriggerEffectData triggerData)
	{
		return triggerData.GetTrigger() == trigger && triggerData.GetDescriptionKey() == descriptionKey;
	}

	#region Getters
	public CardTriggerType GetTrigger() { return trigger; }
	public string GetDescriptionKey() { return descriptionKey; }
    public CardTriggerEffectData GetCardTriggerEffectData() { return sourceTriggerData; }
	public List<CardTriggerState> GetTriggerEffectParams() { return cardTriggerEffects; }
	public List<CardEffectState> GetCardEffectParams() { return cardEffectStates; }

	public string GetDebugName() { return $"CardTriggerEffectState-{trigger}"; }
	public int GetNumEffects() { return cardEffectStates.Count; }
	/// <summary>
	/// The index must lie within 0..GetNumEffects()-1, or the List indexer throws.
	/// </summary>
	public ICardEffectDataOrState GetEffectDataOrState(int effectIdx) { return cardEffectStates[effectIdx]; }
    public int GetNumTraits() { return 0; }
    public ICardTraitDataOrState GetCardTraitDataOrState(int traitIdx) { return null; }
    public string GetLocalizationParameterValue(string param, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext)
    {
        return CardState.GetCardTextReplacementValue(this, relicManager, saveManager, characterContext, param, false);
    }

    public int? GetLocalizationParameterPluralAmount(string param, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext)
    {
        bool wasAmbiguous;
        return CardTextReplacements.GetCardTextReplacementIntegerValue(this, relicManager, saveManager, characterContext, param, out wasAmbiguous);
    }

    public int GetCardPlayedCostStatModifier() { return 0; }
	#endregion
}
