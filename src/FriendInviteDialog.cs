/*
 * Dialog that lists friends and sends them multiplayer invites through the platform services. Open
 * shows a spinner and an empty list until the friends are retrieved, after which UpdateFriends
 * fills and sorts the list; it also stores the deeplink and screen manager and shows the dialog.
 * ApplyScreenInput handles closing, list navigation and each entry's invite and info buttons. An
 * invite sends the deeplink as the connection string to the friend's platform ID and updates that
 * entry when the asynchronous result arrives.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FriendInviteDialog : MonoBehaviour
{
    public bool IsOpen => this.dialog.Active;
    
    [SerializeField] ScreenDialog dialog;
    [SerializeField] GameUISelectable dialogRoot;
    [SerializeField] LayoutGroup friendLayout;
    [SerializeField] Spinner loadingSpinner;
    [SerializeField] TMP_Text informationLabel;
    
    List<FriendInviteEntry> entries;
    string deeplink;
    SelectableListNavigationHelper listNavigationHelper;
    ScreenManager screenManager;
    /// <summary>
    /// Keeps failed invites to one notification dialog at a time; reset when that dialog's callback
    /// runs.
    /// </summary>
    bool isFailedDialogOpen;
    
    public void Open(List<FriendInviteData> friends, bool areFriendsRetrieved, string deeplink, ScreenManager screenManager)
    {
        if (!areFriendsRetrieved)
        {
            // Friends not retrieved yet: show the spinner and populate an empty list;
            // UpdateFriends fills it later and hides the spinner.
            this.loadingSpinner.OrNull()?.Toggle(true);
            this.Initialize(null);
        }
        else
        {
            this.UpdateFriends(friends);
        }

        this.deeplink = deeplink;
        this.screenManager = screenManager;
        this.dialog.SetActive(true, this.gameObject);
        // First-button selection is started as a coroutine so it runs after the list is populated.
        this.StartCoroutine(this.SelectFirstButtonAfterInitialize());
    }

    public void UpdateFriends(List<FriendInviteData> friends)
    {
        this.Initialize(friends);
        
        this.loadingSpinner.OrNull()?.Toggle(false);
        // The information label shows only for an empty list, with the no-friends-online text.
        this.informationLabel.gameObject.SetActive(friends.Count == 0);
        if (friends.Count == 0)
        {
            this.informationLabel.SetTextSafe("FriendInvite_NoFriendsOnline".Localize());
        }
    }
    
    public void Close() => this.dialog.SetActive(false, this.gameObject);
    
    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        if (!this.gameObject.activeSelf)
        {
            // Returning false while inactive lets other handlers receive the input.
            return false;
        }
        
        if (triggeredMappingID == InputManager.Controls.Close
         || triggeredMappingID == InputManager.Controls.Cancel
         || triggeredMappingID == InputManager.Controls.Escape)
        {
            this.Close();
            return true;
        }

        // The navigation helper is looked up on the first input and reused; the Unity null check
        // skips it if the layout has none.
        this.listNavigationHelper = this.listNavigationHelper ?? this.friendLayout.GetComponent<SelectableListNavigationHelper>();
        if (this.listNavigationHelper && this.listNavigationHelper.ApplyScreenInput(triggeredUI, triggeredMappingID))
        {
            return true;
        }
        
        foreach (var entry in this.entries)
        {
            if (entry.TryTriggerInvite(triggeredUI, triggeredMappingID))
            {
                // The entry is disabled while sending; the callback then either marks it sent,
                // which keeps it disabled, or enables it again for a retry.
                entry.SetInviteSending();
                var data = new MultiplayerActivityData {
                    ConnectionString = this.deeplink,
                    PlayerId = entry.FriendData.PlatformId
                };
                AppManager.PlatformServices.MultiplayerActivity.SendInvite(data, success =>
                {
                    // The callback runs later, so it hides the dialog-level spinner itself.
                    this.loadingSpinner.OrNull()?.Toggle(false);
                    if (success)
                    {
                        entry.SetInviteSent();
                    }
                    else
                    {
                        if (!this.isFailedDialogOpen)
                        {
                            this.isFailedDialogOpen = true;
                            this.screenManager.ShowNotificationDialog("FriendInvite_InviteFailed".Localize(), () =>
                            {
                                this.isFailedDialogOpen = false;
                            });
                        }
                        
                        entry.SetInviteRetry();
                    }
                });
                return true;
            }

            if (entry.TryTriggerInfo(triggeredUI, triggeredMappingID))
            {
                AppManager.PlatformServices.OpenUserInfo(entry.FriendData.PlatformId);
                return true;
            }
        }
        
        // Returns true even for unmatched input, so the open dialog takes all input.
        return true;
    }

    void Initialize(List<FriendInviteData> friends)
    {
        // Online friends come first, then alphabetical by display name; a null list populates an
        // empty view.
        this.entries = friends != null
            ? this.friendLayout.PopulateViewList<FriendInviteData, FriendInviteEntry>(friends.OrderByDescending(f => f.IsOnline).ThenBy(f => f.DisplayName).ToList())
            : this.friendLayout.PopulateViewList<FriendInviteData, FriendInviteEntry>(null);
    }
    
    IEnumerator SelectFirstButtonAfterInitialize()
    {
        // Waits one frame, then selects the first invite button only in a navigation input mode,
        // with at least one entry, and when the parent screen allows UI navigation.
        yield return null;
        if (InputManager.Inst.currentInputModeUsesNavigation && this.entries?.Count > 0)
        {
            var screen = this.GetComponentInParent<UIScreen>();
            if (screen == null || screen.AllowUINavigation())
            {
                InputManager.Inst.SelectGameUIComponent(this.entries[0].InviteButton, true);
            }
        }
    }
}
