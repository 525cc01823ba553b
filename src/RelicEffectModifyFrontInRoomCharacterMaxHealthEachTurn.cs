/*
 * Applies a card upgrade to the first non-Pyre-Heart monster in the room named by the end-of-turn
 * parameters, and copies that upgrade onto the card that spawned it. CollectTargets fills the
 * shared roomCharacters list, and both TestEffect and ApplyEffect call it, so the effect fires
 * only when the list is non-empty and ApplyEffect reads the room again instead of reusing the
 * earlier test. The upgrade comes from the CardUpgradeData read in Initialize. The effect also
 * runs in preview mode, but the copy onto the spawner card is skipped there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class RelicEffectModifyFrontInRoomCharacterMaxHealthEachTurn : RelicEffectBase, IEndOfTurnRelicEffect
{
	public override bool CanApplyInPreviewMode => true;

	private CardUpgradeData upgradeData;

	/// <summary>
	/// Reused across calls and cleared at the start of each collection, so it holds only the
	/// characters from the latest collection.
	/// </summary>
	private List<CharacterState> roomCharacters = new List<CharacterState>();

	private void CollectTargets(EndOfTurnRelicEffectParams relicEffectParams)
	{
		roomCharacters.Clear();
		// Collects room-wide monsters with an empty status filter and both health filters, in
		// testing mode outside combat, for the room of the end-of-turn state.
		TargetHelper.CollectTargets(new TargetHelper.CollectTargetsData
		{
			targetMode = TargetMode.Room,
			targetModeStatusEffectsFilter = new List<string>(),
			targetModeHealthFilter = CardEffectData.HealthFilter.Both,
			targetTeamType = Team.Type.Monsters,
			roomIndex = relicEffectParams.roomState.GetRoomIndex(),
			heroManager = relicEffectParams.heroManager,
			monsterManager = relicEffectParams.monsterManager,
			inCombat = false,
			isTesting = true
		}, ref roomCharacters);
		// Walks backward so that RemoveAt cannot shift an unvisited element past the index.
		for (int i = roomCharacters.Count - 1; i >= 0; i--)
		{
			if (roomCharacters[i].IsPyreHeart())
			{
				roomCharacters.RemoveAt(i);
			}
		}
	}

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		upgradeData = relicEffectData.GetParamCardUpgradeData();
	}

	public bool TestEffect(EndOfTurnRelicEffectParams relicEffectParams)
	{
		CollectTargets(relicEffectParams);
		return roomCharacters.Count > 0;
	}
	public IEnumerator ApplyEffect(EndOfTurnRelicEffectParams relicEffectParams)
	{
		SaveManager saveManager = relicEffectParams.saveManager;
		RelicManager relicManager = relicEffectParams.relicManager;
		RoomManager roomManager = relicEffectParams.roomManager;
		CollectTargets(relicEffectParams);
		// Takes index 0 without a check and relies on TestEffect having found at least one target.
		CharacterState character = roomCharacters[0];
		yield return roomManager.GetRoomUI().SetSelectedRoom(character.GetCurrentRoomIndex());
		yield return TimingYieldIfNonCovenant(RelicEffectBase.TimingContext.PreFire, saveManager);
		// Builds a fresh upgrade state from upgradeData each time the effect fires.
		CardUpgradeState upgradeState = new CardUpgradeState();
		upgradeState.Setup(upgradeData);
		yield return character.ApplyCardUpgrade(upgradeState);
		CardState spawnerCard = character.GetSpawnerCard();
		// The spawner card gets the upgrade only outside preview, and only when it spawns this
		// character's source data or has no spawn data.
		if (spawnerCard != null && !relicEffectParams.saveManager.PreviewMode && (character.GetSourceCharacterData() == spawnerCard.GetSpawnCharacterData() || spawnerCard.GetSpawnCharacterData() == null))
		{
			CardAnimator.CardUpgradeAnimationInfo animationInfo = new CardAnimator.CardUpgradeAnimationInfo(spawnerCard, upgradeState, CardPile.None, CardPile.DeckPileTop);
			CardAnimator.DoAddRecentCardUpgrade.Dispatch(animationInfo);
			// Adds the upgrade to the card's temporary modifiers, then refreshes the body text so
			// the card shows the new stats.
			spawnerCard.GetTemporaryCardStateModifiers().AddUpgrade(upgradeState);
			spawnerCard.UpdateCardBodyText();
		}
		NotifyRelicTriggered(relicManager, character);
		yield return TimingYieldIfNonCovenant(RelicEffectBase.TimingContext.PostFire, saveManager);
	}

	public override string GetActivatedDescription()
	{
		// Fills the localized activated text with the bonus HP of the configured upgrade.
		return string.Format(_srcRelicState.GetRelicActivatedKey().Localize(), upgradeData.GetBonusHP());
	}
}
