/*
 * Copies per-run values out of a ScenarioData when a scenario starts and applies them to the hero
 * and player managers. The constructor also rolls the treasure unit count, but only when a spawn
 * pattern exists. Start then appends any trial sin to the blessings and pushes the spawn pattern,
 * blessings and starting energy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class ScenarioState
{
	[SerializeField]
	private List<RelicData> heroBlessings;

	[SerializeField]
	private SpawnPatternData spawnPattern;

	[SerializeField]
	private int startingEnergy;

	public ScenarioState(ScenarioData data, SaveManager saveManager)
	{
		// Copied into a new list so that a trial sin can be appended without changing the asset's
		// array.
		heroBlessings = new List<RelicData>(data.GetHeroBlessingData());
		spawnPattern = data.GetSpawnPattern();
		startingEnergy = data.GetStartingEnergy();
		if (spawnPattern != null)
		{
			SetSpecialCharacters(data, saveManager);
		}
	}

	private void SetSpecialCharacters(ScenarioData data, SaveManager saveManager)
	{
		// The rolled count is passed through the save manager, which returns the number actually
		// used.
		int number = RandomManager.Range(data.GetMinTreasureUnits(), data.GetMaxTreasureUnits(), RngId.Spawning);
		number = saveManager.GetNumberTreasureUnitSpawns(number);
		// spawnPattern is the same object held by the ScenarioData, so this writes onto the shared
		// pattern.
		spawnPattern.SetSpecialCharacters(SpawnPatternData.SpecialCharacterType.Treasure, data.GetTreasureCharacterPool(), number);
	}

	public void Start(HeroManager heroManager, PlayerManager playerManager, SaveManager saveManager)
	{
		if (saveManager.GetTrialEnabled())
		{
			RelicData trialSin = saveManager.GetTrialSin();
			if (trialSin != null)
			{
				heroBlessings.Add(trialSin);
			}
		}
		heroManager.SetSpawnPattern(spawnPattern);
		heroManager.SetHeroBlessings(heroBlessings.ToArray());
		playerManager.AddEnergy(startingEnergy);
	}
}
