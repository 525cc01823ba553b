/*
 * Base for panels shown over one room at a time. A private flag tracks visibility, and
 * ToggleVisible acts only when that flag changes: it activates the object and fades its
 * CanvasGroup in from 0, or deactivates it on hide. Show works out visibility from the room and
 * then calls the subclass's animated or non-animated display method for it. roomUI is available to
 * subclasses once SetRoomUI has been called.
 */
using DG.Tweening;
using LansaLix;
using UnityEngine;

public abstract class RoomUIDisplayBase : MonoBehaviour
{
    protected const float                   CHANGE_SCALE                       = 2f;
    protected const float                   CHANGE_ANIMATION_DURATION          = 0.25f;

    protected const float                   FADE_DURATION                      = 0.25f;
    public          bool                    Visible
    {
        get { return visible; }
    }

    protected       Sequence                changeSequence;
    protected       RoomUI                  roomUI;

    private         bool                    visible                            = false;
    private         CanvasGroup             canvasGroup;

    protected abstract void                 DoShowAnimate(RoomState room);
    protected abstract void                 DoShowNonAnimate(RoomState room);

    protected virtual void                  Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        // Starts hidden and at zero alpha, so the first Show fades in from transparent.
        if (!visible)
        {
            gameObject.SetActive(false);
            
            if (canvasGroup)
            {
                canvasGroup.alpha = 0;
            }
        }
    }

    protected virtual void                  OnDestroy()
    {
        changeSequence?.Kill();
        canvasGroup.OrNull()?.DOKill();
    }

    public virtual void                     SetRoomUI(RoomUI roomUI)
    {
        this.roomUI = roomUI;
    }

    private void ToggleVisible(bool setVisible)
    {
        if (setVisible != visible)
        {
            visible = setVisible;
            gameObject.SetActive(visible);

            // Stops any running fade before hiding or starting a new fade-in.
            canvasGroup.DOKill();
            
            if (canvasGroup && visible)
            {
                canvasGroup.alpha = 0;
                canvasGroup.DOFade(1, FADE_DURATION).SetEase(Ease.InQuad);
            }
        }
    }

    public void Hide()
    {
        ToggleVisible(false);
    }
    
    public void Show(RoomState room, bool animate = true)
    {
        // Hidden for a null room, a pyre room or a disabled room. Every Show call that passes this
        // check runs a DoShow method, including when the panel was already visible, so its content
        // is refreshed.
        bool show = room != null && !room.GetIsPyreRoom() && room.IsRoomEnabled();
        ToggleVisible(show);

        if (show)
        {
            if (animate)
            {
                DoShowAnimate(room);
            }
            else
            {
                DoShowNonAnimate(room);
            }
        } 
    }
}
