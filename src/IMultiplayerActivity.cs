/*
 * Platform multiplayer services: set or delete the current activity, send invites, report recently
 * seen players, and query online friends, gamerpic URIs, display names and invalid names.
 * Asynchronous calls answer through callbacks that take a bool first, then an array or a
 * dictionary result.
 */
using System;
using System.Collections.Generic;

public interface IMultiplayerActivity
{
	void SetActivity(MultiplayerActivityData activityData);

	void DeleteActivity();

	void SendInvite(MultiplayerActivityData activityData, Action<bool> onComplete);

	void ReportRecentPlayersSeen(List<string> recentPlayerPlatformIDs);

	void GetOnlineFriends(List<string> platformIDs, Action<bool, string[]> onComplete);

	void GetGamerpicUris(string[] platformIds, Action<bool, Dictionary<string, string>> onComplete);

	void GetUserDisplayNames(string[] platformIds, Action<bool, Dictionary<string, string>> onComplete);

	void GetInvalidNames(Dictionary<string, string> namesToValidate, Action<bool, string[]> onComplete);
}
