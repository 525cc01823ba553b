using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Takes the targeted units off the train without killing them: they are marked despawned and
/// removed with no death and no death triggers. Its trigger text replaces the trigger's own UI
/// (see CardEffectState.ShouldOverrideTriggerUI).
/// </summary>
public sealed class CardEffectDespawnCharacter : CardEffectBase
{
    private List<CharacterState> toDespawn = new List<CharacterState>();

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        return cardEffectParams.targets.Count > 0;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        // Removal edits the managers' lists, so the targets are copied first.
        toDespawn.Clear();
        toDespawn.AddRange(cardEffectParams.targets);
        foreach (CharacterState target in toDespawn)
        {
            if (target.IsDead || target.IsDestroyed)
            {
                continue;
            }
            target.SetDespawned();
            yield return target.GetCharacterManager().RemoveCharacter(target, false, true);
        }
        toDespawn.Clear();
    }
}
