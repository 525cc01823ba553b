/*
 * Adds one status to every target, scaled by how many stacks of a second status exist in the room
 * of the first target. Both heroes and monsters in that room are counted. Entry 0 of the status
 * list is the status that is added, entry 1 is the status that is counted, and the int parameter
 * is the multiplier.
 */
using System.Collections;
using System.Collections.Generic;

public sealed class CardEffectAddStatusEffectPerOtherEffect : CardEffectAddStatusEffect {
	/// <summary>
	/// A reused buffer that is cleared on each call before the room's characters are gathered into
	/// it.
	/// </summary>
	private List<CharacterState> charsInTargetRoom = new List<CharacterState>();

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams) {
        StatusEffectStackData[] paramStatusEffects = cardEffectState.GetSourceCardEffectData().GetParamStatusEffects();
        // The data must list at least two status effects, or this indexing throws.
        StatusEffectStackData statusEffect = paramStatusEffects[1];
        int paramInt = cardEffectState.GetParamInt();
        StatusEffectStackData statusEffectStackData = paramStatusEffects[0];
        if (statusEffectStackData == null) {
            yield break;
        }

        // The room is taken from the first target only, so there must be at least one target.
        CharacterState characterState = cardEffectParams.targets[0];
        RoomState roomOwner = characterState.GetSpawnPoint().GetRoomOwner();
        charsInTargetRoom.Clear();
        roomOwner.AddCharactersToList(charsInTargetRoom, Team.Type.Heroes | Team.Type.Monsters);

        int countedStacks = 0;
        // Example: characters holding 1 and 3 stacks of the counted status give 4; with a
        // multiplier of 2, each target receives 8 stacks.
        foreach (var chartacterInRoom in charsInTargetRoom) {
            int statusEffectStacks = chartacterInRoom.GetStatusEffectStacks(statusEffect.statusId);
            countedStacks += statusEffectStacks;
        }

        for (int i = cardEffectParams.targets.Count - 1; i >= 0; i--) {
            CharacterState adjacentTarget = cardEffectParams.targets[i];
            // fromEffectType marks these stacks as coming from this effect type.
            var options = new CharacterState.AddStatusEffectParams {
                sourceRelicState = cardEffectParams.sourceRelic,
                sourceIsHero = (cardEffectState.GetSourceTeamType() == Team.Type.Heroes),
                fromEffectType = typeof(CardEffectAddStatusEffectPerOtherEffect)
            };
            adjacentTarget.AddStatusEffect(statusEffectStackData.statusId, countedStacks * paramInt, options);
        }
    }
}
