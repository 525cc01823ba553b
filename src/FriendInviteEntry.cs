/*
 * One row of the friend invite list, showing a friend's name and an invite button whose label and
 * state follow the invite's progress. Set shows Send or Offline, SetInviteSending disables the
 * button and shows the spinner, then SetInviteSent keeps it disabled or SetInviteRetry enables it
 * again. Clear hides the row and drops its data.
 */
using LansaLix;
using TMPro;
using UnityEngine;

public class FriendInviteEntry : MonoBehaviour, IDataView<FriendInviteData>
{
    public FriendInviteData FriendData { get; internal set; }
    public GameUISelectableButton InviteButton => this.inviteButton;

    [SerializeField] GameUISelectableButton inviteButton;
    [SerializeField] GameUISelectableButton infoButton;
    [SerializeField] TMP_Text buttonLabel;
    [SerializeField] TMP_Text nameLabel;
    [SerializeField] Spinner buttonSpinner;
    
    public void Clear()
    {
        this.gameObject.SetActive(false);
        this.FriendData = null;
    }

    public void Set(FriendInviteData data, int index)
    {
        this.gameObject.SetActive(true);
        this.FriendData = data;
        this.nameLabel.SetTextSafe(data.DisplayName);
        
        this.buttonSpinner.OrNull()?.Toggle(false);
        this.buttonLabel.SetTextSafe((data.IsOnline ? "FriendInvite_InviteSend" : "FriendInvite_InviteOffline").Localize());
        // Offline friends get a disabled invite button.
        this.inviteButton.SetState(data.IsOnline ? GameUISelectableButton.State.Enabled : GameUISelectableButton.State.Disabled);
    }

    public void SetInviteSending()
    {
        this.buttonSpinner.OrNull()?.Toggle(true);
        this.inviteButton.SetState(GameUISelectableButton.State.Disabled);
    }

    public void SetInviteRetry()
    {
        this.buttonSpinner.OrNull()?.Toggle(false);
        this.buttonLabel.SetTextSafe("FriendInvite_InviteRetry".Localize());
        this.inviteButton.SetState(GameUISelectableButton.State.Enabled);
    }
    
    public void SetInviteSent()
    {
        this.buttonSpinner.OrNull()?.Toggle(false);
        this.buttonLabel.SetTextSafe("FriendInvite_InviteSent".Localize());
        this.inviteButton.SetState(GameUISelectableButton.State.Disabled);
    }

    public bool TryTriggerInvite(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        return this.inviteButton.TryTrigger(triggeredUI, triggeredMappingID);
    }
    
    public bool TryTriggerInfo(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // Since && binds tighter than ||, info also opens on ContextAction while the invite button
        // is selected, so a controller user need not move to the info button.
        return this.infoButton.TryTrigger(triggeredUI, triggeredMappingID) 
               || triggeredMappingID == InputManager.Controls.ContextAction
               && InputManager.Inst.IsGameUIComponentSelected(this.inviteButton);
    }
}
