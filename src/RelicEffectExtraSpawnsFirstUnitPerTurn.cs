/// <summary>
/// Adds a configured number of extra spawns when a unit spawns on a team that matches the filter.
/// The teams are compared as bit flags, so any shared bit counts, and the spawning unit's data is
/// not consulted. The effect also applies in preview mode, and notifications are suppressed.
/// </summary>
public sealed class RelicEffectExtraSpawnsFirstUnitPerTurn : RelicEffectBase, IUnitSpawnCountModifierRelicEffect
{
    int extraSpawns;
    Team.Type teamFilter;

    public override bool CanApplyInPreviewMode => true;
    public override bool CanShowNotifications => false;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        this.extraSpawns = relicEffectData.GetParamInt();
        this.teamFilter = relicEffectData.GetParamSourceTeam();
    }

    public int GetUnitSpawnCountModifier(CharacterData spawningUnitData, Team.Type spawningOnTeam)
    {
        if ((spawningOnTeam & teamFilter) != 0)
            return extraSpawns;
        return 0;
    }
}
