/*
 * Holds a serialized emote and input control for a button; CloseEmoteOptions unhighlights the
 * enclosing LivePresenceEntry.
 */
using UnityEngine;
using LansaLix;

[RequireComponent(typeof(GameUISelectableButton))]
public sealed class EmoteButton : MonoBehaviour, IGameUISubComponent
{
    [SerializeField]
    private Emote associatedEmote;
    [SerializeField]
    private InputManager.Controls input;
    
    private LivePresenceEntry parentEntry;
    
    public Emote AssociatedEmote => associatedEmote;
    public InputManager.Controls Input => input;
    
    public void CloseEmoteOptions()
    {
        if (parentEntry == null)
            parentEntry = GetComponentInParent<LivePresenceEntry>();

        parentEntry.OrNull()?.SetHighlighted(false);
    }
}
