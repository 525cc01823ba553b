/*
 * When a character of the source team is added, gives it every configured trigger unless it has
 * any of the excluded subtypes. The trigger adds sit between the pre-fire and post-fire timing
 * yields of TimingYieldIfNonCovenant.
 */
using System.Collections;
using System.Collections.Generic;

public sealed class RelicEffectAddTriggerOnEnemySpawn : RelicEffectBase
{
    private List<CharacterTriggerData> triggers;
    private Team.Type sourceTeam;
    private SubtypeData[] excludeCharacterSubtypes;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);

        triggers = relicEffectData.GetTriggers();
        sourceTeam = relicEffectData.GetParamSourceTeam();
        excludeCharacterSubtypes = relicEffectData.GetParamExcludeCharacterSubtypes();
    }

    public override IEnumerator OnCharacterAdded(CharacterState character, CardState fromCard, RelicManager relicManager, SaveManager saveManager,
                                                 PlayerManager playerManager, RoomManager roomManager, CombatManager combatManager, CardManager cardManager)
	{
		if (character.GetTeamType() == sourceTeam)
	    {
            // One matching excluded subtype ends the coroutine before any timing wait or trigger
            // add.
            foreach (SubtypeData subtypeData in excludeCharacterSubtypes)
            {
                if (character.GetHasSubtype(subtypeData))
                {
                    yield break;
                }
            }

            // The pre-fire wait runs before the triggers are added, and the post-fire wait runs
            // after them.
            yield return TimingYieldIfNonCovenant(TimingContext.PreFire, saveManager);

            foreach (CharacterTriggerData data in triggers)
            {
                character.AddTrigger(data, true, false, 0);
            }

            yield return TimingYieldIfNonCovenant(TimingContext.PostFire, saveManager);
        }
    }
}
