/*
 * Base for a modal dialog of game-mode choices that also acts as a navigation layer. Initialize
 * stores the managers that subclasses use. Open shows the dialog through the screen transition and
 * keeps a callback, which Close runs after hiding it. ApplyScreenInput handles cheat and close
 * inputs itself, then hands every input to TryTriggerButtons, which subclasses override.
 */
using System.Collections.Generic;
using LansaLix.Loading;
using UnityEngine;

public class GameModeOptionsDialog : MonoBehaviour, INavigationLayer
{
    public delegate void OnDialogCompleted();

    [SerializeField]
    private ScreenTransition screenTransition;

    [SerializeField]
    private List<Transform> includeInNavigationLayer;

    protected GameStateManager gameStateManager;
    protected ScreenManager screenManager;
    protected SaveManager saveManager;

    /// <summary>
    /// Set by each Open and invoked by each Close; null when opened without a callback, in which
    /// case Close only hides.
    /// </summary>
    protected OnDialogCompleted completedAction;

    public bool IsOpen => gameObject.activeSelf;

    public LansaLix.IGameUIComponent PreviouslySelectedUI { get; set; }

    public virtual void Initialize(ScreenManager screenManager, GameStateManager gameStateManager, SaveManager saveManager)
    {
        this.screenManager = screenManager;
        this.gameStateManager = gameStateManager;
        this.saveManager = saveManager;
    }

    public virtual bool ApplyScreenInput(LansaLix.CoreInputControlMapping mapping, LansaLix.IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        switch (triggeredMappingID)
        {
            case InputManager.Controls.Cheat:
                screenManager.HandleCommonInputs(triggeredMappingID);
                break;
            case InputManager.Controls.Close:
            case InputManager.Controls.Cancel:
            case InputManager.Controls.Escape:
                Close();
                break;
        }

        // Runs even after Close has just hidden the dialog, so subclasses see every input.
        TryTriggerButtons(triggeredUI, triggeredMappingID);

        // Always reports the input as handled, so it does not reach layers beneath the dialog.
        return true;
    }

    public virtual void Open(OnDialogCompleted callback = null)
    {
        screenTransition.SetActive(true, gameObject);
        completedAction = callback;
    }

    public void Close()
    {
        SoundManager.PlaySfxSignal.Dispatch("UI_Cancel");
        screenTransition.SetActive(false, gameObject);
        completedAction?.Invoke();
    }

    protected virtual void TryTriggerButtons(LansaLix.IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
    }

    public void SetLayerNavigatable(bool navigatable)
    {
        InputManager.ToggleSelectableNavigation(transform, navigatable);

        // The extra transforms are only switched on here; when navigatable is false, only this
        // dialog's own transform is toggled.
        if (navigatable && !includeInNavigationLayer.IsNullOrEmpty())
        {
            foreach (var t in includeInNavigationLayer)
            {
                InputManager.ToggleSelectableNavigation(t, navigatable);
            }
        }
    }

    public virtual LansaLix.IGameUIComponent GetDefaultGameUISelectable()
    {
        // Subclasses return the control that should be selected first.
        return null;
    }
}
