/*
 * When a character is added, gives it every configured trigger if it is on the source team and
 * passes the subtype check. GetTrigger and HideTriggerTooltip answer from the first configured
 * trigger only.
 */
using System.Collections;
using System.Collections.Generic;

public sealed class RelicEffectAddTrigger : RelicEffectBase, ITriggerRelicEffect
{
    private List<CharacterTriggerData> triggerData;
    private Team.Type sourceTeam;
    private SubtypeData characterSubtype;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        triggerData = relicEffectData.GetTriggers();
        sourceTeam = relicEffectData.GetParamSourceTeam();
        characterSubtype = relicEffectData.GetParamCharacterSubtype();
    }

    public override IEnumerator OnCharacterAdded(CharacterState character, CardState fromCard, RelicManager relicManager, SaveManager saveManager,
                                                 PlayerManager playerManager, RoomManager roomManager, CombatManager combatManager, CardManager cardManager)
	{
		// Characters of another team, or ones failing the subtype check, get nothing.
		if (character.GetTeamType() == sourceTeam && character.GetCharacterManager().DoesCharacterPassSubtypeCheck(character, characterSubtype))
	    	{
			    foreach (CharacterTriggerData data in triggerData)
			    {
                    // Every trigger in the list is added, even though the tooltip methods look
                    // only at the first.
                    character.AddTrigger(data, true, true, -1);
			    }
		    }
			
        yield break;
    }
    
    public CharacterTriggerData.Trigger GetTrigger()
    {
        CharacterTriggerData data = triggerData.GetValueOrDefault<CharacterTriggerData>(index: 0);
        // With no triggers configured, OnDeath is reported as the trigger type.
        return data != null ? data.GetTrigger() : CharacterTriggerData.Trigger.OnDeath;
    }

    public bool HideTriggerTooltip()
    {
        // An empty trigger list also hides the tooltip.
        return triggerData.Count == 0 || triggerData[0].GetHideTriggerTooltip();
    }
}
