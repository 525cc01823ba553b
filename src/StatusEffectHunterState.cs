/*
 * Declares the status effect with id hunter, which adds no behaviour of its own.
 */
using UnityEngine;

public sealed class StatusEffectHunterState : StatusEffectState
{
    public const string StatusId = "hunter";
}
