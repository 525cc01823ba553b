using UnityEngine;
using System.Collections;
using System.Text;

/// <summary>
/// Base contract every relic effect implements; the specific hook interfaces extend it.
/// </summary>
public interface IRelicEffect
{
    /// <summary>
    /// When false, the effect is skipped while previewing a battle.
    /// </summary>
    bool CanApplyInPreviewMode { get; }

    // Does any of the conditions require meta data?
    bool ContainsMetaCondition { get; }

    /// <summary>
    /// Called once to bind this effect to its relic state, source relic data and effect data.
    /// </summary>
    void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData);
    /// <summary>
    /// Coroutine, so callers must iterate it for the effect to complete.
    /// </summary>
    IEnumerator OnCharacterAdded(CharacterState character, CardState fromCard, RelicManager relicManager, SaveManager saveManager, PlayerManager playerManager, RoomManager roomManager, CombatManager combatManager, CardManager cardManager);
    void OnCharacterStatusEffectApplied(CharacterState character, StatusEffectState statusEffect, RelicManager relicManager, SaveManager saveManager, bool spawnEffect);

    /// <summary>
    /// Called when card statistics change so that conditions can update their counts.
    /// </summary>
    void OnTrigger(CardStatistics cardStatistics);
    /// <summary>
    /// Resets or advances condition tracking when a statistics duration window ends.
    /// </summary>
    void UpdateConditionsOnDurationEnd(CardStatistics.EntryDuration duration);

    // Add any additional information relevant to this trigger effect
    // If more than one active, this is an array.
    AdditionalTooltipData[] GetAdditionalTooltips();
    bool GetTriggerTooltipsSuppressed();

    string GetActivatedDescription();
    /// <summary>
    /// Appends the progress text for conditions to stringBuilder instead of returning a new string.
    /// </summary>
    void AppendConditionCountDisplay(StringBuilder stringBuilder, CardStatistics cardStatistics);

    /// <summary>
    /// True when every condition holds for the given statistics.
    /// </summary>
    bool AreConditionsTrue(CardStatistics cardStatistics);
    ICardEffectDataOrState GetCardEffectDataOrState();
}
