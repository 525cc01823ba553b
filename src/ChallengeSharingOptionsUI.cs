/*
 * Offers three ways to share a challenge: open its details screen in share mode, copy a deeplink
 * built from the initiator's share code to the clipboard, or open a friend-invite dialog that
 * carries the same link. Initialize must run first. It stores the challenge and screen manager and
 * shows only the buttons whose platform features are supported. When invites are supported, it
 * starts a coroutine that collects friends with display names and then asks the platform which of
 * them are online. The friends list and areFriendsRetrieved are shared between that coroutine and
 * ApplyScreenInput, so the dialog can open before retrieval ends and is updated once it does.
 */
using LansaLix;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ChallengeSharingOptionsUI : MonoBehaviour
{
    [SerializeField] GameUISelectableButton copySteamDeeplinkButton;
    [SerializeField] GameUISelectableButton friendInviteButton;
    [SerializeField] GameUISelectableButton customizeChallengeButton;
    [SerializeField] FriendInviteDialog friendInviteDialog;

    /// <summary>
    /// Filled by GetFriends and handed to the dialog as the same list instance, so online flags set
    /// later in the callback show up in what the dialog holds.
    /// </summary>
    private List<FriendInviteData> friends = new List<FriendInviteData>();
    /// <summary>
    /// Stays false until HandleFriendsRetrieved runs, and is passed to the dialog when it opens.
    /// </summary>
    private bool areFriendsRetrieved;
    private ChallengeData challengeData;
    private ScreenManager screenManager;

    private const string DEEPLINK_FORMAT = "monstertrain://challenge/{0}";

    public void Initialize(ChallengeData challengeData, ScreenManager screenManager)
    {
        this.challengeData = challengeData;
        this.screenManager = screenManager;

        friendInviteButton.gameObject.SetActive(AppManager.PlatformServices.SupportsFeature(PlatformFeature.SendFriendInvites));
        copySteamDeeplinkButton.gameObject.SetActive(AppManager.PlatformServices.SupportsFeature(PlatformFeature.GenerateDeepLinks));

        // Reset before the coroutine starts; when invites are unsupported it stays false because
        // GetFriends never runs.
        areFriendsRetrieved = false;
        if(AppManager.PlatformServices.SupportsFeature(PlatformFeature.SendFriendInvites))
        {
            StartCoroutine(GetFriends());
        }
    }

    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // Check the friend dialog first
        if(friendInviteDialog.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID)) { return true; }

        // The buttons are skipped while this object is inactive, but the dialog above still
        // receives input.
        if(isActiveAndEnabled)
        {
            if(customizeChallengeButton.TryTrigger(triggeredUI, triggeredMappingID))
            {
                // The callback receives the shown screen, casts it to ChallengeDetailsScreen and
                // gives it the challenge with RunType.Share.
                screenManager.ShowChallengeDetailsScreen((IScreen screen) =>
                {
                    (screen as ChallengeDetailsScreen).SetChallenge(RunType.Share, challengeData, true);
                });
                return true;
            }

            if(copySteamDeeplinkButton.TryTrigger(triggeredUI, triggeredMappingID))
            {
                CoreUtil.CopyToClipboard(string.Format(DEEPLINK_FORMAT, this.challengeData.GetInitiatorData().ShareCode));
                return true;
            }

            if(friendInviteButton.TryTrigger(triggeredUI, triggeredMappingID))
            {
                // This is the same link the copy button puts on the clipboard: the share code
                // replaces {0} in DEEPLINK_FORMAT.
                var deeplink = string.Format(DEEPLINK_FORMAT, this.challengeData.GetInitiatorData().ShareCode);
                friendInviteDialog.Open(friends, areFriendsRetrieved, deeplink, screenManager);
            }
        }

        return false;
    }

    /// <summary>
    /// The whole collection step runs before the single yield, and the online lookup completes
    /// through its callback rather than through the coroutine.
    /// </summary>
    IEnumerator GetFriends()
    {
        var allFriends = AppManager.PlatformServices.GetFriendPlatformIDs(false);
        foreach(var friendId in allFriends)
        {
            var displayName = AppManager.PlatformServices.GetDisplayNameFromFriendPlatformID(friendId);
            // Friends without a display name are left out of the invite list.
            if(!string.IsNullOrEmpty(displayName))
            {
                // A platform ID that appears twice still produces only one entry.
                var existingFriend = friends.Exists(f => f.PlatformId == friendId);
                if(!existingFriend)
                {
                    friends.Add(
                        new FriendInviteData { PlatformId = friendId, DisplayName = displayName }
                    );
                }
            }
        }

        // With no friends the online lookup is skipped and retrieval is marked done at once.
        if(friends.Count > 0)
        {
            var allFriendIds = friends.Select(f => f.PlatformId).ToList();
            AppManager.PlatformServices.MultiplayerActivity.GetOnlineFriends(allFriendIds, (success, onlineIds) =>
            {
                // On failure or an empty result every friend stays offline, but retrieval is still
                // marked done below.
                if(success)
                {
                    if(onlineIds != null && onlineIds.Length > 0)
                    {
                        for(int i = 0; i < onlineIds.Length; i++)
                        {
                            // Online IDs that match no listed friend are ignored.
                            var foundFriend = friends.FirstOrDefault(f => f.PlatformId == onlineIds[i]);
                            if(foundFriend != null)
                            {
                                foundFriend.IsOnline = true;
                            }
                        }
                    }
                }
                
                HandleFriendsRetrieved(friends);
            });
        }
        else
        {
            HandleFriendsRetrieved(friends);
        }

        yield return null;
    }

    /// <summary>
    /// Pushes the list only into an already open dialog; a dialog opened later gets the list and
    /// the flag through Open instead.
    /// </summary>
    private void HandleFriendsRetrieved(List<FriendInviteData> friends)
    {
        areFriendsRetrieved = true;
        if(friendInviteDialog.IsOpen)
        {
            friendInviteDialog.UpdateFriends(friends);
        }
    }
}
