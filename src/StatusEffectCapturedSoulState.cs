/*
 * Declares the status effect with id captured_soul, which adds no behaviour of its own.
 */
using LansaLix;

public sealed class StatusEffectCapturedSoulState : StatusEffectState
{
    public const string StatusId = "captured_soul";
}
