/*
 * Damages characters when a played card will exhaust. TestCardPlayed scans the card's trait states
 * for an exhaust trait whose WillExhaustOnNextPlay is true. At the first such trait it collects
 * targets into a shared list. OnCardPlayed then damages each collected target with this relic as
 * the source. Damage uses the raw integer parameter, while GetActivatedDescription shows its
 * absolute value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class RelicEffectDamageOnExhaust : RelicEffectBase, ICardPlayedRelicEffect, IRelicEffect
{
	public override bool CanApplyInPreviewMode
	{
		get
		{
            // Random-in-room targeting cannot be previewed; all other modes can.
            return this.targetMode != TargetMode.RandomInRoom;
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
		this._damageAmount = relicEffectData.GetParamInt();
        // When no team is configured, targeting widens to heroes and monsters together.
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
	    // Mathf.Abs shows the size of the parameter in the activated text, so -5 appears as 5.
	    return string.Format(LocalizationExtensions.Localize(relicActivatedKey, null), Mathf.Abs(this._damageAmount));
    }

	public bool TestCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
	{
        if (relicEffectParams == null || relicEffectParams.cardState == null)
        {
            return false;
        }
        foreach (CardTraitState cardTraitState in relicEffectParams.cardState.GetTraitStates())
        {
            CardTraitExhaustState cardTraitExhaustState = cardTraitState as CardTraitExhaustState;
            // Returns at the first exhaust trait that will fire; a trait that won't exhaust on
            // this play is passed over and scanning continues.
            if (cardTraitExhaustState != null && cardTraitExhaustState.WillExhaustOnNextPlay(relicEffectParams.cardState, relicEffectParams.relicManager))
            {
                var data = new TargetHelper.CollectTargetsData
				{
					targetMode = this.targetMode,
					targetModeStatusEffectsFilter = new List<string>(),
					targetModeHealthFilter = CardEffectData.HealthFilter.Both,
					targetTeamType = this.targetTeam,
					roomIndex = relicEffectParams.roomIndex,
					heroManager = relicEffectParams.heroManager,
					monsterManager = relicEffectParams.monsterManager,
					roomManager = relicEffectParams.roomManager,
					inCombat = false,
					isTesting = true
				};
				this.targets.Clear();
				TargetHelper.CollectTargets(data, ref this.targets);
                // True only when the collection found at least one target; a card without such a
                // trait falls through to false.
                return this.targets.Count > 0;
            }
        }
		return false;
	}

	public IEnumerator OnCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
	{
        // Relies on the list left by TestCardPlayed for this same play.
        foreach (CharacterState target in this.targets)
		{
			NotifyRelicTriggered(relicEffectParams.relicManager, target);
            yield return relicEffectParams.combatManager.ApplyDamageToTarget(this._damageAmount, target, new CombatManager.ApplyDamageToTargetParameters()
			{
			    relicState = this._srcRelicState, vfxAtLoc = this._srcRelicEffectData.GetAppliedVfx(), showDamageVfx = true
			});
		}
	}

    private int _damageAmount;
    private Team.Type targetTeam;
    private TargetMode targetMode;
    private List<CharacterState> targets = new List<CharacterState>();
}
