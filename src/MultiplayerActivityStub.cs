/*
 * Holds the data describing a multiplayer activity and supplies an IMultiplayerActivity that does
 * nothing with it. Only SendInvite calls its callback, always with success; the query methods
 * never invoke theirs, so callers waiting on those results receive nothing.
 */
using System.Collections.Generic;
public class MultiplayerActivityData
{
	public string ConnectionString
	{
		get;
		set;
	}

	public string PlayerId
	{
		get;
		set;
	}

	/// <summary>
	/// Starts at -1 rather than 0 until a value is assigned.
	/// </summary>
	public int CurrentPlayers
	{
		get;
		set;
	} = -1;


	public int MaxPlayers
	{
		get;
		set;
	} = -1;

}
public class MultiplayerActivityStub : IMultiplayerActivity
{
	public void SetActivity(MultiplayerActivityData activityData) { }
	public void DeleteActivity() { }
	public void SendInvite(MultiplayerActivityData activityData, System.Action<bool> onComplete) { onComplete?.Invoke(true); }
	public void ReportRecentPlayersSeen(List<string> recentPlayerPlatformIDs) { }
	public void GetOnlineFriends(List<string> platformIDs, System.Action<bool, string[]> onComplete) { }
	public void GetGamerpicUris(string[] platformIds, System.Action<bool, Dictionary<string, string>> onComplete) { }
	public void GetUserDisplayNames(string[] platformIds, System.Action<bool, Dictionary<string, string>> onComplete) { }
	public void GetInvalidNames(Dictionary<string, string> namesToValidate, System.Action<bool, string[]> onComplete) { }
}
