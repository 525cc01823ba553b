/*
 * Grants energy whenever a character is added to the room, optionally only for one team. It works
 * through the base class's OnCharacterAdded hook rather than a relic-effect interface, and reports
 * itself with NotifyRoomRelicTriggered using a parameter object built from the managers passed in.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;

public sealed class RelicEffectEnergyOnUnitSpawned : RelicEffectBase
{
    int energy;
    Team.Type teamFilter;

    public override string GetActivatedDescription()
    {
        // The base description is used as a format string whose placeholder receives the energy
        // amount.
        return string.Format(base.GetActivatedDescription(), this.energy);
    }

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        this.energy = relicEffectData.GetParamInt();
        this.teamFilter = relicEffectData.GetParamSourceTeam();
    }

    public override IEnumerator OnCharacterAdded(CharacterState character, CardState fromCard, RelicManager relicManager, SaveManager saveManager, PlayerManager playerManager, RoomManager roomManager, CombatManager combatManager, CardManager cardManager)
    {
        // Team.Type.None turns the filter off, so characters of every team count.
        if (teamFilter == Team.Type.None || character.GetTeamType() == teamFilter)
        {
            NotifyRoomRelicTriggered(new RelicEffectParams { relicManager = relicManager, playerManager = playerManager, roomManager = roomManager, saveManager = saveManager });
            playerManager.AddEnergy(energy);
            yield break;
        }
        yield break;
    }
}
