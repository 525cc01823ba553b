/*
 * Reads a trait's name, its int parameter (raw or modified by save data), its status effects and
 * their modified stacks.
 */
using UnityEngine;

public interface ICardTraitDataOrState
{
	string GetTraitStateName();

	int GetParamInt();

	int GetModifiedParamInt(SaveManager saveManager);

	StatusEffectStackData[] GetParamStatusEffects();

	int GetModifiedStatusEffectStacks(StatusEffectStackData statusEffectStackData);
}
