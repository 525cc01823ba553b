/*
 * Screen that hosts RunHistoryUI with a minimal HUD. Setup subscribes Close to the UI's close
 * signal, and OnDestroy removes that listener. Input goes first to RunHistoryUI, then to the back
 * button, then to the common keys.
 */
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

public class RunHistoryScreen : UIScreen
{
	[SerializeField]
	private RunHistoryUI runHistoryUI;

	[SerializeField]
	private GameUISelectableButton backButton;

	public override ScreenName GetScreenName()
	{
		return ScreenName.RunHistory;
	}

	public override Hud.State GetHudState()
	{
		return Hud.State.Minimal;
	}

	public override IGameUIComponent GetDefaultGameUISelectable()
	{
		return runHistoryUI.GetDefaultGameUISelectable();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		runHistoryUI.closeScreenSignal.RemoveListener(Close);
	}

	/// <summary>
	/// A null state is replaced with a new default state before the UI is initialized.
	/// </summary>
	public void Setup(SaveManager saveManager, RunHistoryUI.RunHistoryUIState uiState = null)
	{
		Log.Verbose(LogGroups.Gameflow, "Entered Run History");
		if (uiState == null)
		{
			uiState = new RunHistoryUI.RunHistoryUIState();
		}
		runHistoryUI.closeScreenSignal.AddListener(Close);
		runHistoryUI.Initalize(uiState, screenManager, saveManager);
	}

	private void ReturnToMainMenu()
	{
		screenManager.ReturnToMainMenu();
	}

	/// <summary>
	/// Always reports input as handled. The back button returns to the main menu rather than only
	/// closing this screen.
	/// </summary>
	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (runHistoryUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
		{
			return true;
		}

		if (backButton.TryTrigger(triggeredUI, triggeredMappingID))
		{
			ReturnToMainMenu();
			return true;
		}

		switch (triggeredMappingID)
		{
			case InputManager.Controls.Cheat:
			case InputManager.Controls.Settings:
			case InputManager.Controls.Escape:
				screenManager.HandleCommonInputs(triggeredMappingID);
				break;
		}
		return true;
	}
}
