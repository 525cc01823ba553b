/*
 * Status effect that makes its character immune to the endless status each time stacks of it are
 * added.
 */
using LansaLix;

public sealed class StatusEffectCardlessState : StatusEffectState
{
    public const string StatusId = "cardless";

    public override void OnStacksAdded(CharacterState character, int numStacksAdded)
    {
        character.AddImmunity(StatusEffectEndlessState.StatusId);
    }
}
