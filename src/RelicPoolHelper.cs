/*
 * Static filters that pick collectable relics from a pool for a class or for no class, and that
 * find relics newly unlocked by a class level-up. Each filter also drops relics whose required DLC
 * is not enabled for the current run, except when a level-up query sets bypassDlcCheck.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;

public class RelicPoolHelper
{
	
	
	public static List<CollectableRelicData> GetNonStartingRelicsForClass(RelicPool relicPool, SaveManager saveManager, ClassData classData, List<string> excludeRelicsDataIds)
	{
		
		// Unlock levels are compared with the main class level from the run's starting conditions,
		// not with a level taken from classData.
		int startingConditionsMainClassLevel = saveManager.GetStartingConditionsMainClassLevel();
		List<CollectableRelicData> list = new List<CollectableRelicData>();
		if (relicPool == null)
		{
			
			// Null arguments are only logged; the filtering below still runs.
			Log.Warning(LogGroups.Gameplay, "[RelicPoolHelper.GetNonStartingRelicsForClass]: relicPool is null");
		}
		if (classData == null)
		{
			
			Log.Warning(LogGroups.Gameplay, "[RelicPoolHelper.GetNonStartingRelicsForClass]: classData is null");
		}
		if (excludeRelicsDataIds == null)
		{
			
			Log.Warning(LogGroups.Gameplay, "[RelicPoolHelper.GetNonStartingRelicsForClass]: excludeRelicsDataIds is null");
		}
		foreach (CollectableRelicData collectableRelicData in relicPool.GetAllChoices())
		{
			bool isRelicPresent = true;
			if (collectableRelicData == null)
			{
				
				Log.Warning(LogGroups.Gameplay, "[RelicPoolHelper.GetNonStartingRelicsForClass]: relic is null");
				// A null pool entry is logged and skipped.
				isRelicPresent = false;
			}
			// Keeps a relic that is linked to classData, unlocked at or below the starting level,
			// not excluded by ID and whose DLC is enabled.
			if (isRelicPresent && collectableRelicData.GetLinkedClass() == classData && startingConditionsMainClassLevel >= collectableRelicData.GetUnlockLevel() && !excludeRelicsDataIds.Contains(collectableRelicData.GetID()) && CheckRelicForDLC(collectableRelicData, saveManager))
			{
				list.Add(collectableRelicData);
			}
		}
		return list;
	}

	
	public static List<CollectableRelicData> GetNonClassRelics(RelicPool relicPool, SaveManager saveManager, List<string> excludeRelicsDataIds)
	{
		
		List<CollectableRelicData> list = new List<CollectableRelicData>();
		foreach (CollectableRelicData collectableRelicData in relicPool.GetAllChoices())
		{
			// Only relics with no linked class pass, along with the same exclusion and DLC checks.
			if (collectableRelicData.GetLinkedClass() == null && !excludeRelicsDataIds.Contains(collectableRelicData.GetID()) && CheckRelicForDLC(collectableRelicData, saveManager))
			{
				list.Add(collectableRelicData);
			}
		}
		return list;
	}

	
	public static List<CollectableRelicData> GetRelicsUnlockedByClassLevelUp(RelicUnlockParameters relicUnlockParameters)
	{
		
		int prevLevel = relicUnlockParameters.prevLevel;
		int nextLevel = relicUnlockParameters.nextLevel;
		List<CollectableRelicData> list = new List<CollectableRelicData>();
		// A level that stays the same or drops means nothing unlocks.
		if (nextLevel <= prevLevel)
		{
			
			return list;
		}
		foreach (CollectableRelicData collectableRelicData in relicUnlockParameters.allRelics)
		{
			// Counts a relic when its unlock level is above prevLevel and at most nextLevel; for
			// example, prevLevel 2 and nextLevel 4 take levels 3 and 4 but not 2. Null entries,
			// archived relics and relics of other classes are left out.
			if (!(collectableRelicData == null) && !(collectableRelicData.GetLinkedClass() != relicUnlockParameters.classData) && !collectableRelicData.IsArchived && prevLevel < collectableRelicData.GetUnlockLevel() && nextLevel >= collectableRelicData.GetUnlockLevel() && (relicUnlockParameters.bypassDlcCheck || CheckRelicForDLC(collectableRelicData, relicUnlockParameters.saveManager)))
			{
				list.Add(collectableRelicData);
			}
		}
		return list;
	}

	
	private static bool CheckRelicForDLC(CollectableRelicData relic, SaveManager saveManager)
	{
		return saveManager.IsDlcEnabledForCurrentRun(relic.GetRequiredDLC());
	}

	
	/// <summary>
	/// Input bundle for GetRelicsUnlockedByClassLevelUp; allRelics is filtered instead of a relic
	/// pool.
	/// </summary>
	public sealed class RelicUnlockParameters
	{
		
		public SaveManager saveManager;

		
		public List<CollectableRelicData> allRelics;

		
		public ClassData classData;

		
		public int prevLevel;

		
		public int nextLevel;

		
		public bool bypassDlcCheck;
	}
}
