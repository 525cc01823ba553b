/*
 * Contract for one card effect. Setup takes its effect state, TestEffect and TestEffectOnTarget
 * check whether it can apply, and ApplyEffect runs it as a coroutine. Flag properties cover play
 * after the boss dies, preview mode, the engine room and random targeting. Text methods build the
 * descriptions, and GetTooltipsStatusList appends status IDs to a list passed by reference.
 */
using System.Collections;

public interface ICardEffect
{
	bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams);

	bool TestEffectOnTarget(CardEffectState cardEffectState, CardEffectParams cardEffectParams, CharacterState target);

	IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams);

	bool CanPlayAfterBossDead { get; }

	bool CanApplyInPreviewMode { get; }

	bool CanPlayInEngineRoom { get; }

	bool CanRandomizeTargetMode { get; }

	string GetActivatedDescription(CardEffectState cardEffectState);

	void Setup(CardEffectState cardEffectState);

	string GetCardText(CardEffectState cardEffectState, RelicManager relicManager = null);

	string GetHintText(CardEffectState cardEffectState, CharacterState selfTarget);

	string GetDescriptionAsTrait(CardEffectState cardEffectState);

	bool IsTriggerStackable { get; }

	void GetTooltipsStatusList(CardEffectState cardEffectState, ref System.Collections.Generic.List<string> outStatusIdList);

	bool HasRandomTarget(CardEffectState cardEffectState, CombatManager combatManager);
}
