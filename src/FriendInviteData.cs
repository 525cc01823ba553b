/// <summary>
/// Plain holder for an invitable friend's platform id, display name and online state.
/// </summary>
public class FriendInviteData
{
    public string PlatformId { get; set; }
    public string DisplayName { get; set; }
    public bool IsOnline { get; set; }
}
