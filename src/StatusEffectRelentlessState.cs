/// <summary>
/// Each time stacks are added, makes the character immune to the rooted status.
/// </summary>
public sealed class StatusEffectRelentlessState : StatusEffectState
{
    public const string StatusId = "relentless";
    
    public override void OnStacksAdded(CharacterState character, int numStacksAdded)
    {
        character.AddImmunity(StatusEffectRootedState.StatusId);
    }
}
