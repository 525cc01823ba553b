/*
 * Status effect with id "attractdamage" that adds nothing beyond StatusEffectState.
 */
using UnityEngine;

public sealed class StatusEffectAttractDamageState : StatusEffectState
{
    public const string StatusId = "attractdamage";
}
