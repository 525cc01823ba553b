/*
 * Shows a button in a locked or unlocked look. SetLocked disables the button component, swaps
 * background sprite and colour, fades one graphic to 25% alpha and hides the content root; the
 * lock overlay appears only when locked and not hidden by HideLock. Both setters store their flag
 * and recompute the overlay, so they can be called in any order.
 */
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

public class LockedButton : MonoBehaviour
{
    public GameUISelectableButton Button => button;

    [SerializeField]
    private GameUISelectableButton button;

    [SerializeField]
    private SpriteSwapper backgroundSpriteSwapper;
    
    [SerializeField]
    private ColorSwapper backgroundColorSwapper;

    [SerializeField]
    private GameObject contentRoot;
    
    [SerializeField]
    private GameObject lockedRoot;

    [SerializeField]
    private Graphic fadeWhenLocked;
    
    private bool locked;
    private bool hideLock;

    public void SetLocked(bool locked)
    {
        this.locked = locked;

        // Disabling the component, not the GameObject, keeps the button visible while locked.
        button.enabled = !locked;
        backgroundSpriteSwapper.OrNull()?.SetAlternativeSprite(locked);
        backgroundColorSwapper.OrNull()?.SetAlternativeColor(locked);

        if(fadeWhenLocked) {
            fadeWhenLocked.color = fadeWhenLocked.color.SetAlpha(locked ? 0.25f : 1f);
        }
        
        contentRoot.OrNull()?.SetActive(!locked);
        RefreshLockedRootVisibility();
    }

    public void HideLock(bool hideLock)
    {
        this.hideLock = hideLock;
        RefreshLockedRootVisibility();
    }

    private void RefreshLockedRootVisibility()
    {
        lockedRoot.OrNull()?.SetActive(locked && !hideLock);
    }
}
