using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// Unlocks achievements on the platform. Story events unlock them by name (the Ink
/// TRIGGER_ACHIEVEMENT command raises InkWriter.inkAchievementSignal); each unlock is handed to
/// every registered IAchievementReceiver (the platform services) with the platform's key for it.
/// Unlocks raised before any receiver is registered are kept and handed over once one arrives.
/// </summary>
public sealed class AchievementManager : MonoBehaviour, IClient, IProvider
{
	/// <summary>
	/// The game's achievements. Story content refers to them by member name.
	/// </summary>
	public enum Achievement
	{
		BotherMerchant,
		WinWithoutRelics,
	}

	/// <summary>
	/// The key a platform knows an achievement by. sKey is what the platform's achievement API
	/// takes.
	/// </summary>
	[Serializable]
	public class AchievementPlatformKey
	{
		public Achievement achievement;
		public string sKey;
	}

	/// <summary>
	/// Platform keys by achievement. An achievement with no entry uses its member name as the key.
	/// </summary>
	[SerializeField]
	private List<AchievementPlatformKey> platformKeys = new List<AchievementPlatformKey>();

	private List<IAchievementReceiver> achievementReceivers = new List<IAchievementReceiver>();
	private List<Achievement> pendingAchievements = new List<Achievement>();
	private InkWriter inkWriter;

	private void Start()
	{
		AppManager.LogManagerStartBegin(GetType());
		DepInjector.AddProvider(this);
		DepInjector.AddClient(this);
		AppManager.LogManagerStartEnd(GetType());
	}

	private void OnDestroy()
	{
		inkWriter?.inkAchievementSignal.RemoveListener(UnlockAchievement);
		DepInjector.RemoveProvider(this);
		DepInjector.RemoveClient(this);
	}

	public void UnlockAchievement(Achievement achievement)
	{
		if (achievementReceivers.Count == 0)
		{
			if (!pendingAchievements.Contains(achievement))
			{
				pendingAchievements.Add(achievement);
			}
			return;
		}

		Log.Verbose(LogGroups.Gameflow, $"Unlocking achievement {achievement}");
		AchievementPlatformKey key = GetPlatformKey(achievement);
		foreach (IAchievementReceiver receiver in achievementReceivers)
		{
			receiver.FireAchievement(key);
		}
	}

	public AchievementPlatformKey GetPlatformKey(Achievement achievement)
	{
		foreach (AchievementPlatformKey platformKey in platformKeys)
		{
			if (platformKey != null && platformKey.achievement == achievement && !string.IsNullOrEmpty(platformKey.sKey))
			{
				return platformKey;
			}
		}
		return new AchievementPlatformKey { achievement = achievement, sKey = achievement.ToString() };
	}

	#region IClient

	public void NewProviderAvailable(IProvider newProvider)
	{
		if (DepInjector.MapProvider(newProvider, ref inkWriter))
		{
			inkWriter.inkAchievementSignal.AddListener(UnlockAchievement);
		}

		if (newProvider is IAchievementReceiver receiver && !achievementReceivers.Contains(receiver))
		{
			achievementReceivers.Add(receiver);
			// Unlocks raised while no platform was listening are handed over now.
			List<Achievement> pending = new List<Achievement>(pendingAchievements);
			pendingAchievements.Clear();
			foreach (Achievement achievement in pending)
			{
				UnlockAchievement(achievement);
			}
		}
	}

	public void NewProviderFullyInstalled(IProvider newProvider)
	{
	}

	public void ProviderRemoved(IProvider removeProvider)
	{
		if (removeProvider is InkWriter removedWriter && removedWriter == inkWriter)
		{
			inkWriter.inkAchievementSignal.RemoveListener(UnlockAchievement);
		}
		DepInjector.UnmapProvider(removeProvider, ref inkWriter);

		if (removeProvider is IAchievementReceiver receiver)
		{
			achievementReceivers.Remove(receiver);
		}
	}

	#endregion
}
