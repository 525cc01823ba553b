/*
 * Start menu dialog for class runs with a continue option and a new game option. Open sets up the
 * continue option from the saves and shows the new game art only when continue is hidden. Default
 * selection favours continue while it is visible, and a triggered option either continues the run
 * or starts a new one.
 */
using LansaLix;
using UnityEngine;

public class SingleplayerOptionsDialog : GameModeOptionsDialog
{
    [SerializeField]
    private ContinueGameOption continueGameOption;
    [SerializeField]
    private GameModeOption newGameOption;
    [SerializeField]
    private GameObject newGameArtRoot;
    
    public override void Open(OnDialogCompleted callback = null)
    {
        base.Open(callback);
        continueGameOption.Initialize(saveManager, RunType.Class);

        newGameArtRoot.OrNull()?.SetActive(!continueGameOption.gameObject.activeSelf);
    }

    public override IGameUIComponent GetDefaultGameUISelectable()
    {
        if (continueGameOption.gameObject.activeSelf)
        {
            return continueGameOption.GetDefaultGameUISelectable();
        }
        else
        {
            return newGameOption.GetDefaultGameUISelectable();
        }
    }
    
    protected override void TryTriggerButtons(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // Continue is checked first; a trigger that neither option handles does nothing here.
        if (continueGameOption.TryTrigger(triggeredUI, triggeredMappingID))
        {
            gameStateManager.ContinueRun(RunType.Class);
            return;
        }

        if (newGameOption.TryTrigger(triggeredUI, triggeredMappingID))
        {
            // The erase prompt is skipped only for a player who has neither seen the intro scenario nor
            // ever had a class run.
            bool showModifiers = !saveManager.GetHasSeenFtueScenario();
            showModifiers &= !saveManager.HasRun(RunType.Class);
            gameStateManager.StartNewRun(RunType.Class, autoConfirm: showModifiers);
            return;
        }
    }

}
