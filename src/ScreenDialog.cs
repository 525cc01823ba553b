using System;
using DG.Tweening;
using LansaLix;
using UnityEngine;

/// <summary>
/// The dialog panel of a screen or menu: a ScreenTransition that opens with a short scale-in of
/// its content and closes through its close button. Subclasses call base.ApplyScreenInput first
/// and handle their own buttons when it returns false; Cancel and Escape are left to the owning
/// screen, which decides what backing out closes (SettingsScreen.CloseDialog).
/// </summary>
public class ScreenDialog : ScreenTransition
{
    [SerializeField]
    protected GameUISelectableButton _closeButton;

    /// <summary>
    /// The panel that scales in on open; with none the dialog simply appears.
    /// </summary>
    [SerializeField]
    private Transform contentRoot;

    [SerializeField]
    private float openScale = 0.9f;

    [SerializeField]
    private float openDuration = 0.15f;

    public virtual void Open()
    {
        SetActive(true);
    }

    public virtual void Close()
    {
        SetActive(false);
    }

    /// <summary>
    /// Closes the dialog on its close button and reports the input as handled. A closed dialog
    /// handles nothing.
    /// </summary>
    public virtual bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        if (!Active)
        {
            return false;
        }

        if (_closeButton != null && _closeButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            Close();
            return true;
        }

        return false;
    }

    protected override void TransitionToActive(bool setActive, GameObject owner, Action callback)
    {
        base.TransitionToActive(setActive, owner, null);

        if (contentRoot == null)
        {
            callback?.Invoke();
            return;
        }

        contentRoot.DOKill();
        if (setActive)
        {
            contentRoot.localScale = Vector3.one * openScale;
            contentRoot.DOScale(Vector3.one, openDuration).SetEase(Ease.OutBack).OnComplete(() => callback?.Invoke());
        }
        else
        {
            contentRoot.localScale = Vector3.one;
            callback?.Invoke();
        }
    }
}
