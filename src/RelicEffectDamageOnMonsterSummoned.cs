/*
 * Damages characters whenever a monster other than the pyre heart is added. OnCharacterAdded
 * collects targets in the new monster's room and sorts them by room and position. It then damages
 * each target that lacks the untouchable status. The first hit in each room does room-level work
 * first: it removes dead characters, selects and notifies the room, and waits for the post-fire
 * delay. Every hit is preceded by the pre-fire delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class RelicEffectDamageOnMonsterSummoned : RelicEffectBase
{
	public override bool CanApplyInPreviewMode
	{
		get
		{
            return true;
		}
	}

	public override bool CanShowNotifications
	{
		get
		{
			return false;
		}
	}

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		this.damageAmount = relicEffectData.GetParamInt();
        this.targetTeam = (Team.Type)relicEffectData.GetParamSourceTeam() != Team.Type.None ? relicEffectData.GetParamSourceTeam() : (Team.Type.Heroes | Team.Type.Monsters);
        this.targetMode = relicEffectData.GetTargetMode();
	}

    public override string GetActivatedDescription()
    {
	    string relicActivatedKey = this._srcRelicData.GetRelicActivatedKey();
	    if (!LocalizationExtensions.HasTranslation(relicActivatedKey))
	    {
	        return null;
	    }
	    return string.Format(LocalizationExtensions.Localize(relicActivatedKey, null), Mathf.Abs(this.damageAmount));
    }

	public override IEnumerator OnCharacterAdded(CharacterState character, CardState fromCard, RelicManager relicManager, SaveManager saveManager, PlayerManager playerManager, RoomManager roomManager, CombatManager combatManager, CardManager cardManager)
	{
		// Null characters, non-monsters and the pyre heart all end the coroutine without dealing
		// damage.
		if (character == null)
		{
			yield break;
		}
        if (character.GetTeamType() != Team.Type.Monsters)
        {
            yield break;
        }
        if (character.IsPyreHeart())
        {
            yield break;
        }
		this.targets.Clear();
	    var data = new TargetHelper.CollectTargetsData
		{
			targetMode = this.targetMode,
			targetModeStatusEffectsFilter = new List<string>(),
			targetModeHealthFilter = CardEffectData.HealthFilter.Both,
			targetTeamType = this.targetTeam,
			roomIndex = character.GetCurrentRoomIndex(),
			heroManager = combatManager.GetHeroManager(),
			monsterManager = combatManager.GetMonsterManager(),
			roomManager = roomManager,
			inCombat = false,
			isTesting = true
		};
		TargetHelper.CollectTargets(data, ref this.targets);
		// Same order as the card-played effect: higher room index first, then lower position in
		// room, so rooms 1 and 3 give room 3's units first.
		this.targets.Sort(delegate(CharacterState a, CharacterState b)
		{
			int currentRoomIndex = a.GetCurrentRoomIndex();
			int currentRoomIndex2 = b.GetCurrentRoomIndex();
			int indexInRoom = a.GetSpawnPoint(false).GetIndexInRoom();
			int indexInRoom2 = b.GetSpawnPoint(false).GetIndexInRoom();
			if (currentRoomIndex == currentRoomIndex2)
			{
				return indexInRoom.CompareTo(indexInRoom2);
			}
			return currentRoomIndex2.CompareTo(currentRoomIndex);
		});
	    // Records rooms already announced so the room-level steps run once per room per call.
	    this.roomIndicesHit.Clear();
	    foreach (CharacterState target in this.targets)
	    {
	        // Untouchable targets are skipped entirely: they take no damage and do not cause their
	        // room to be announced.
	        if (!target.HasStatusEffect("untouchable"))
	        {
	            int roomIndex = target.GetCurrentRoomIndex();
	            if (!this.roomIndicesHit.Contains(roomIndex))
	            {
	                // Dead characters are removed once for each newly entered room, before that
	                // room is selected.
	                yield return combatManager.RemoveDeadCharacters(null, false, false);
	                yield return roomManager.GetRoomUI().SetSelectedRoom(roomIndex, false);
	                this.roomIndicesHit.Add(roomIndex);
	                NotifyRelicTriggered(relicManager, roomManager.GetRoom(roomIndex));
	                // Both delays come from the active timing set on the save manager.
	                yield return CoreUtil.WaitForSecondsOrBreak(saveManager.GetActiveTiming().RelicEffectPostFire);
	            }
	            yield return CoreUtil.WaitForSecondsOrBreak(saveManager.GetActiveTiming().RelicEffectPreFire);
	            NotifyRelicTriggered(relicManager, target);
	            yield return combatManager.ApplyDamageToTarget(this.damageAmount, target, new CombatManager.ApplyDamageToTargetParameters
	            {
	                relicState = this._srcRelicState, vfxAtLoc = this._srcRelicEffectData.GetAppliedVfx(), showDamageVfx = true
	            });
	        }
	    }
    }

    private int damageAmount;
    private Team.Type targetTeam;
    private TargetMode targetMode;
    private List<CharacterState> targets = new List<CharacterState>();
    private List<int> roomIndicesHit = new List<int>();
}
