/*
 * Runs the main menu screen: it collects its services from providers, initializes once the save,
 * game state and pub/sub managers are all mapped, and then shows or hides controls according to
 * platform features and whether a player ID exists. Input enters through ApplyScreenInput, which
 * offers it first to open dialogs and the DLC toggle and banner, and then to TryTriggerButton,
 * where each menu button opens a dialog or another screen. Opening one calls SelectButton, which
 * locks every menu button until ResetButtons runs from a dialog's close callback or from the
 * opened screen's completion. DLC availability is copied into an Animator bool whenever it
 * changes.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.UI;

public sealed class MainMenuScreen : UIScreen
{
	[UnityEngine.SerializeField]
	private MainMenuButton singleplayerButton;

	[UnityEngine.SerializeField]
	private MainMenuButton multiplayerButton;

	[UnityEngine.SerializeField]
	private MainMenuButton runHistoryButton;

	[UnityEngine.SerializeField]
	private MainMenuButton compendiumButton;

	[UnityEngine.SerializeField]
	private MainMenuButton settingsButton;

	[UnityEngine.SerializeField]
	private MainMenuButton creditsButton;

	[UnityEngine.SerializeField]
	private MainMenuButton quitButton;

	[UnityEngine.Header("Login button"), UnityEngine.SerializeField]
	private LayoutGroup loggedInOptionsGroup;

	[UnityEngine.SerializeField]
	private GameObject loggedOutOptionsGroup;

	[UnityEngine.SerializeField]
	private MainMenuButton loginButton;

	[UnityEngine.SerializeField]
	private GameUISelectableButton changeUserButton;

	[UnityEngine.SerializeField]
	private TMPro.TMP_Text usernameLabel;

	[UnityEngine.Header("Social buttons"), UnityEngine.SerializeField]
	private GameUISelectableButton patchNotesButton;

	[UnityEngine.SerializeField]
	private GameUISelectableButton discordButton;

	[UnityEngine.SerializeField]
	private GameUISelectableButton modSettingsButton;

	[UnityEngine.SerializeField]
	private ColorSwapper modSettingsIndicator;

	[UnityEngine.SerializeField]
	private GameObject buildNumberLabel;

	[UnityEngine.Header("Dialogs"), UnityEngine.SerializeField]
	private GameModeOptionsDialog singleplayerOptionsDialog;

	[UnityEngine.SerializeField]
	private GameModeOptionsDialog multiplayerOptionsDialog;

	[UnityEngine.SerializeField]
	private PatchNotesUI patchNotesDialog;

	[UnityEngine.Header("DLC"), UnityEngine.SerializeField]
	private DLCToggle hellforgedDlcToggle;

	[UnityEngine.SerializeField]
	private DLCBanner hellforgedDlcBanner;

	[UnityEngine.SerializeField]
	private float buttonFadeTime = 0.5f;

	/// <summary>
	/// These service references are filled by NewProviderAvailable as providers arrive;
	/// CanInitialize waits for saveManager, gameStateManager and pubsubManager, while
	/// richPresenceManager may still be null, which is why SetScreenActive uses ?. on it.
	/// </summary>
	private SaveManager saveManager;

	private GameStateManager gameStateManager;

	private PubSubManager pubsubManager;

	private RichPresenceManager richPresenceManager;

	/// <summary>
	/// Built lazily by CollectMenuButtons and reused afterwards; it holds the buttons that
	/// SelectButton locks and ResetButtons restores.
	/// </summary>
	private List<MainMenuButton> menuButtons;

	/// <summary>
	/// Fetched in Initialize; HandleDlcStateChanged writes the Hellforged_Enabled parameter into
	/// it.
	/// </summary>
	private UnityEngine.Animator animator;

	public override void NewProviderAvailable(IProvider provider)
	{
		base.NewProviderAvailable(provider);
		// A true result marks the moment screenManager becomes available, and the main menu is
		// flagged active right then.
		if (DepInjector.MapProvider(provider, ref screenManager))
		{
			screenManager.SetScreenActive(ScreenName.MainMenu, active: true);
		}
		DepInjector.MapProvider(provider, ref saveManager);
		DepInjector.MapProvider(provider, ref gameStateManager);
		DepInjector.MapProvider(provider, ref soundManager);
		DepInjector.MapProvider(provider, ref pubsubManager);
		// Rich presence is set to the main-menu state as soon as the manager is mapped, and again
		// by SetScreenActive each time the screen becomes active.
		if (DepInjector.MapProvider(provider, ref richPresenceManager))
		{
			richPresenceManager.SetMainMenuState();
		}
	}

	public override ScreenName GetScreenName()
	{
		return ScreenName.MainMenu;
	}

	public override ScreenManager.ScreenPriority GetScreenPriority()
	{
		return ScreenManager.ScreenPriority.Bottom;
	}

	public override Hud.State GetHudState()
	{
		return Hud.State.Hidden;
	}

	protected override void Start()
	{
		base.Start();
		// Each handler added here is removed in OnDestroy; the enabledDlcChangedSignal listener is
		// added later, in Initialize, where saveManager is required to be mapped.
		AppManager.StartUpDataReceivedSignal.AddListener(HandleStartUpDataReceived);
		AppManager.PlatformServices.PlayerIDChanged += HandleUserIdChanged;
		AppManager.PlatformServices.PlayerDisplayInfoChanged += HandleUserIdChanged;
		AppManager.PlatformServices.DlcOwnershipChanged += HandleDlcStateChanged;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		AppManager.StartUpDataReceivedSignal.RemoveListener(HandleStartUpDataReceived);
		AppManager.PlatformServices.PlayerIDChanged -= HandleUserIdChanged;
		AppManager.PlatformServices.PlayerDisplayInfoChanged -= HandleUserIdChanged;
		// Pairs with the AddListener in Initialize; HandleDlcStateChanged is also attached to
		// DlcOwnershipChanged, so both sources are detached.
		saveManager.enabledDlcChangedSignal.RemoveListener(HandleDlcStateChanged);
		AppManager.PlatformServices.DlcOwnershipChanged -= HandleDlcStateChanged;
	}

	protected override bool CanInitialize()
	{
		// Readiness needs the base checks plus saveManager, gameStateManager and pubsubManager; if
		// any is missing the result is false.
		if (base.CanInitialize() && saveManager != null && gameStateManager != null)
		{
			return pubsubManager != null;
		}
		return false;
	}

	protected override void Initialize()
	{
		Log.Verbose(LogGroups.Gameflow, "Entered Main Menu");
		// Without the QuitGame feature the quit button is hidden, and CollectMenuButtons leaves it
		// out of menuButtons under the same condition.
		if (!AppManager.PlatformServices.SupportsFeature(PlatformFeature.QuitGame))
		{
			quitButton.gameObject.SetActive(value: false);
		}
		base.Initialize();
		animator = GetComponent<UnityEngine.Animator>();
		// ResetButtons also builds menuButtons on first use and re-enables the DLC toggle and
		// build number label.
		ResetButtons();
		soundManager.PlayMusic("Wind", 0f);
		soundManager.StopAllSfxByTag("TrainLoop");
		bool modsSupported = AppManager.PlatformServices.SupportsFeature(PlatformFeature.Mods);
		modSettingsButton.OrNull()?.gameObject.SetActive(modsSupported);
		// The indicator is only coloured when mods are supported, since otherwise the mod settings
		// button was just hidden; its alternative colour follows IsModSupportEnabled.
		if (modsSupported)
		{
			modSettingsIndicator.OrNull()?.SetAlternativeColor(AppManager.PlatformServices.IsModSupportEnabled());
		}
		singleplayerOptionsDialog.Initialize(screenManager, gameStateManager, saveManager);
		multiplayerOptionsDialog.Initialize(screenManager, gameStateManager, saveManager);
		patchNotesButton.gameObject.SetActive(AppManager.PlatformServices.SupportsFeature(PlatformFeature.PatchNotes));
		discordButton.gameObject.SetActive(AppManager.PlatformServices.SupportsFeature(PlatformFeature.DiscordRedirect));
		hellforgedDlcBanner.Initialize();
		hellforgedDlcToggle.Initialize(saveManager);
		// Subscribing and then calling the handler once brings the animator in line with the
		// current DLC state instead of waiting for the first change.
		saveManager.enabledDlcChangedSignal.AddListener(HandleDlcStateChanged);
		HandleDlcStateChanged();
		// These checks run on each Initialize: clear leftover multiplayer subscriptions, set the
		// multiplayer notification from last-seen timestamps, and update the daily challenge
		// streak.
		CheckPubSub();
		CheckLastSeen();
		CheckDailyChallengeUnlockStreak();
		saveManager.ProcessSaveFileCache();
		SetupUIBasedOnLoginState();
		// Prompts for a player ID when none exists; the null callback means nothing runs when it
		// closes, unlike the login button path, which passes SetupUIBasedOnLoginState.
		if (!AppManager.PlatformServices.HasPlayerID())
		{
			AppManager.PlatformServices.ShowAcquirePlayerIdDialog(screenManager, null);
		}
	}

	public override void SetScreenActive(bool active)
	{
		base.SetScreenActive(active);
		if (active)
		{
			richPresenceManager?.SetMainMenuState();
		}
	}

	/// <summary>
	/// Attached to both PlayerIDChanged and PlayerDisplayInfoChanged, so a display name change also
	/// refreshes usernameLabel.
	/// </summary>
	private void HandleUserIdChanged()
	{
		SetupUIBasedOnLoginState();
	}

	protected override void ToggleScreenNavigation(bool canNavigate)
	{
		base.ToggleScreenNavigation(canNavigate);
		// Re-applies the login layout whenever navigation is re-enabled, so login changes made
		// while navigation was off are shown.
		if (canNavigate)
		{
			SetupUIBasedOnLoginState();
		}
	}

	private void SetupUIBasedOnLoginState()
	{
		// Platform events can arrive while the main menu is inactive; in that case the layout and
		// selection are left untouched.
		if (!screenManager.GetScreenActive(ScreenName.MainMenu))
		{
			Log.Debug(LogGroups.UI, "SetupUIBasedOnLoginState called when Main Menu is not active");
			return;
		}
		// With login support, every control here follows hasPlayerId: with no ID, the logged-in
		// group, DLC toggle, banner and change-user button are hidden, the main buttons are not
		// interactable, and only loggedOutOptionsGroup shows.
		if (AppManager.PlatformServices.SupportsFeature(PlatformFeature.UserLogin))
		{
			bool hasPlayerId = AppManager.PlatformServices.HasPlayerID();
			loggedInOptionsGroup.gameObject.SetActive(hasPlayerId);
			singleplayerButton.Button.interactable = hasPlayerId;
			multiplayerButton.Button.interactable = hasPlayerId;
			runHistoryButton.Button.interactable = hasPlayerId;
			compendiumButton.Button.interactable = hasPlayerId;
			singleplayerButton.Button.interactable = hasPlayerId;
			singleplayerButton.Button.interactable = hasPlayerId;
			creditsButton.Button.interactable = hasPlayerId;
			settingsButton.Button.interactable = hasPlayerId;
			hellforgedDlcToggle.SetVisible(hasPlayerId);
			hellforgedDlcBanner.SetVisible(hasPlayerId);
			loggedOutOptionsGroup.SetActive(!hasPlayerId);
			changeUserButton.gameObject.SetActive(hasPlayerId);
			if (hasPlayerId)
			{
				TextMeshProHelper.SetTextSafe(usernameLabel, AppManager.PlatformServices.GetPlayerDisplayName());
			}
			// Called after the groups are switched so the new default selection comes from the
			// updated layout.
			screenManager.SelectDefaultGameObject();
		}
		else
		{
			// Without login support, only the logged-out group and change-user button are hidden;
			// the main buttons' interactable state is not changed here.
			loggedOutOptionsGroup.SetActive(value: false);
			changeUserButton.gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// The order sets precedence: an open patch notes dialog, the DLC toggle, the open options
	/// dialogs, the DLC banner, then the menu buttons; the first handler that returns true consumes
	/// the input.
	/// </summary>
	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (patchNotesDialog.IsOpen && patchNotesDialog.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
		{
			return true;
		}
		if (hellforgedDlcToggle.ApplyScreenInput(triggeredUI, triggeredMappingID))
		{
			return true;
		}
		if (singleplayerOptionsDialog.IsOpen && singleplayerOptionsDialog.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
		{
			return true;
		}
		if (multiplayerOptionsDialog.IsOpen && multiplayerOptionsDialog.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
		{
			return true;
		}
		if (hellforgedDlcBanner.ApplyScreenInput(triggeredUI, triggeredMappingID))
		{
			return true;
		}
		if (TryTriggerButton(triggeredUI, triggeredMappingID))
		{
			return true;
		}
		switch (triggeredMappingID)
		{
		case InputManager.Controls.Submit:
		case InputManager.Controls.Clicked:
		{
			// A submit or click on any component that carries a UrlButton sub-component activates
			// it; components without one fall through.
			if ((triggeredUI?.GetUISubComponent<UrlButton>()).OrNull() != null)
			{
				triggeredUI.GetUISubComponent<UrlButton>().Activate();
			}
			break;
		}
		// Cheat input is forwarded to the screen manager's shared handler.
		case InputManager.Controls.Cheat:
			screenManager.HandleCommonInputs(triggeredMappingID);
			break;
		}
		return true;
	}

	public override IGameUIComponent GetDefaultGameUISelectable()
	{
		// When the logged-in group is hidden the login button is the only useful target, so it
		// becomes the default.
		if (!loggedInOptionsGroup.gameObject.activeSelf)
		{
			return loginButton.Button;
		}
		return singleplayerButton.Button;
	}

	public bool IsMultiplayerOptionsDialogOpen()
	{
		return multiplayerOptionsDialog.IsOpen;
	}

	public bool IsAnyDialogOpen()
	{
		// Counts navigation layers pushed on this screen, which TryTriggerButton does when it
		// opens either options dialog.
		return navigationLayerStack.Count > 0;
	}

	public void CloseDialogs()
	{
		// Each dialog is closed only if it reports IsOpen, so calling this with nothing open does
		// nothing.
		if (singleplayerOptionsDialog.IsOpen)
		{
			singleplayerOptionsDialog.Close();
		}
		if (multiplayerOptionsDialog.IsOpen)
		{
			multiplayerOptionsDialog.Close();
		}
		if (patchNotesDialog.IsOpen)
		{
			patchNotesDialog.Close();
		}
	}

	public void EnableDLCToggle()
	{
	}

	public void DisableDLCToggle()
	{
	}

	/// <summary>
	/// Buttons are tried in a fixed order and the first whose TryTrigger accepts the input handles
	/// it; false is returned only when none does. Options buttons open a dialog and push a
	/// navigation layer, while screen buttons pass the screen name to SelectButton so the menu
	/// resets when that screen completes.
	/// </summary>
	private bool TryTriggerButton(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (singleplayerButton.Button.TryTrigger(triggeredUI, triggeredMappingID))
		{
			// HandleOptionsDialogClosed is the close callback; it pops the layer pushed on the
			// next line and restores the buttons.
			singleplayerOptionsDialog.Open(HandleOptionsDialogClosed);
			PushNavigationLayer(singleplayerOptionsDialog);
			SelectButton(singleplayerButton);
		}
		else if (multiplayerButton.Button.TryTrigger(triggeredUI, triggeredMappingID))
		{
			// Besides the usual cleanup, closing the multiplayer dialog re-runs CheckLastSeen so
			// the notification uses whatever last-seen values are saved by then.
			multiplayerOptionsDialog.Open(delegate
			{
				HandleOptionsDialogClosed();
				CheckLastSeen();
			});
			PushNavigationLayer(multiplayerOptionsDialog);
			SelectButton(multiplayerButton);
		}
		else if (runHistoryButton.Button.TryTrigger(triggeredUI, triggeredMappingID))
		{
			// The callback receives the shown screen and hands it saveManager.
			screenManager.ShowScreen(ScreenName.RunHistory, delegate(IScreen screen)
			{
				(screen as RunHistoryScreen).Setup(saveManager);
			});
			SelectButton(runHistoryButton);
		}
		else if (settingsButton.Button.TryTrigger(triggeredUI, triggeredMappingID))
		{
			screenManager.ShowScreen(ScreenName.Settings, delegate(IScreen screen)
			{
				(screen as SettingsScreen).ShowSettingsOnly();
			});
			SelectButton(settingsButton, ScreenName.Settings);
		}
		else if (quitButton.Button.TryTrigger(triggeredUI, triggeredMappingID))
		{
			UnityEngine.Application.Quit();
		}
		else if (loginButton.Button.TryTrigger(triggeredUI, triggeredMappingID) || changeUserButton.TryTrigger(triggeredUI, triggeredMappingID))
		{
			// Login and change-user share one dialog, and its callback re-applies the login layout
			// once it closes.
			AppManager.PlatformServices.ShowAcquirePlayerIdDialog(screenManager, SetupUIBasedOnLoginState);
		}
		else if (compendiumButton.Button.TryTrigger(triggeredUI, triggeredMappingID))
		{
			// The compendium is activated directly rather than through ShowScreen; SelectButton
			// still registers a reset for when it completes.
			screenManager.SetScreenActive(ScreenName.Compendium, active: true);
			SelectButton(compendiumButton, ScreenName.Compendium);
		}
		else if (patchNotesButton.TryTrigger(triggeredUI, triggeredMappingID))
		{
			patchNotesDialog.Show();
		}
		else if (modSettingsButton.TryTrigger(triggeredUI, triggeredMappingID))
		{
			// Mod settings open only when mods are online; otherwise a localized offline warning
			// dialog is shown instead.
			if (AppManager.PlatformServices.AreModsOnline())
			{
				screenManager.ShowScreen(ScreenName.ModSettings);
			}
			else
			{
				screenManager.ShowDialog(new Dialog.Data
				{
					content = "Message_ModWarning_Offline".Localize()
				});
			}
		}
		else
		{
			// Credits is the last candidate, so a miss here means no button handled the input; on
			// a hit the music fades out over 0.25 seconds before the credits screen opens.
			if (!creditsButton.Button.TryTrigger(triggeredUI, triggeredMappingID))
			{
				return false;
			}
			soundManager.StopMusic(0.25f);
			screenManager.ShowScreen(ScreenName.Credits);
			SelectButton(creditsButton, ScreenName.Credits);
		}
		return true;
	}

	private void HandleOptionsDialogClosed()
	{
		// Shared by both options dialogs, so it pops both layers instead of tracking which dialog
		// closed.
		PopNavigationLayer(singleplayerOptionsDialog);
		PopNavigationLayer(multiplayerOptionsDialog);
		ResetButtons();
	}

	/// <summary>
	/// Reverses SelectButton: each menu button is restored, and the DLC toggle and build number
	/// label come back.
	/// </summary>
	private void ResetButtons()
	{
		CollectMenuButtons();
		foreach (MainMenuButton menuButton in menuButtons)
		{
			menuButton.ResetButton();
		}
		hellforgedDlcToggle.OrNull()?.SetInteractable(interactable: true);
		buildNumberLabel.OrNull()?.SetActive(value: true);
	}

	/// <summary>
	/// For example, triggering settings locks every menu button, selects settings, fades the others
	/// over buttonFadeTime (0.5 seconds by default), disables the DLC toggle and hides the build
	/// label; when the Settings screen completes, ResetButtons undoes all of it.
	/// </summary>
	private void SelectButton(MainMenuButton selectedButton, ScreenName openedScreen = ScreenName.NONE)
	{
		if (openedScreen != ScreenName.NONE)
		{
			screenManager.OnScreenCompleted(openedScreen, delegate
			{
				ResetButtons();
			});
		}
		CollectMenuButtons();
		foreach (MainMenuButton menuButton in menuButtons)
		{
			menuButton.Button.interactable = false;
			// Buttons are matched by their Button reference.
			if (menuButton.Button == selectedButton.Button)
			{
				menuButton.Select();
			}
			else
			{
				menuButton.Deselect(buttonFadeTime);
			}
		}
		hellforgedDlcToggle.OrNull()?.SetInteractable(interactable: false);
		buildNumberLabel.OrNull()?.SetActive(value: false);
	}

	private void CollectMenuButtons()
	{
		// Once filled, the list is kept, so the QuitGame and UserLogin checks below take effect
		// only on the first build.
		if (menuButtons != null && menuButtons.Count > 0)
		{
			return;
		}
		if (menuButtons == null)
		{
			menuButtons = new List<MainMenuButton>();
		}
		menuButtons.Clear();
		menuButtons.Add(singleplayerButton);
		menuButtons.Add(multiplayerButton);
		menuButtons.Add(compendiumButton);
		menuButtons.Add(runHistoryButton);
		menuButtons.Add(settingsButton);
		menuButtons.Add(creditsButton);
		if (AppManager.PlatformServices.SupportsFeature(PlatformFeature.QuitGame))
		{
			menuButtons.Add(quitButton);
		}
		if (AppManager.PlatformServices.SupportsFeature(PlatformFeature.UserLogin))
		{
			menuButtons.Add(loginButton);
		}
	}

	private void CheckPubSub()
	{
		// Arriving here while still subscribed means a multiplayer session was left without
		// cleanup, so every subscription is dropped.
		if (pubsubManager.Subscribed)
		{
			Log.Warning(LogGroups.Pubsub, "Arrived at the Main Menu while still subscribed to PubNub - unsubscribing to all");
			pubsubManager.UnsubscribeAll();
		}
		if (pubsubManager.TimeoutLeaveGame)
		{
			// The flag is cleared before the dialog is shown, so the lost-connection message
			// appears once per timeout.
			pubsubManager.TimeoutLeaveGame = false;
			Log.Warning(LogGroups.Pubsub, "Arrived at the Main Menu after leaving a multiplayer run due to a timeout");
			screenManager.ShowDialog(new Dialog.Data
			{
				content = "Message_LostConnection".Localize()
			});
		}
	}

	private void CheckLastSeen()
	{
		// With no startup data yet, the notification is left unchanged; HandleStartUpDataReceived
		// calls this again once the data arrives.
		if (AppManager.StartUpData != null)
		{
			// Either timestamp being newer is enough: a daily timestamp of 200 against a last-seen
			// value of 150 turns the notification on even when custom challenges are unchanged.
			bool hasNewChallenges = AppManager.StartUpData.DailyChallengeTimestamp > saveManager.GetMetagameSave().GetDailyChallengeLastSeen() || AppManager.StartUpData.CustomChallengesTimestamp > saveManager.GetMetagameSave().GetCustomChallengesLastSeen();
			multiplayerButton.EnableNotification(hasNewChallenges);
		}
	}

	private void CheckDailyChallengeUnlockStreak()
	{
		saveManager.GetMetagameSave().CheckDailyUnlockedMasteryCriteriaStreak();
	}

	private void HandleStartUpDataReceived()
	{
		CheckLastSeen();
	}

	private void HandleDlcStateChanged()
	{
		// Runs once from Initialize and again on each enabled-DLC or ownership change.
		bool hellforgedAvailable = saveManager.IsDlcAvailableWhenStartingRun(DLC.Hellforged);
		animator.SetBool("Hellforged_Enabled", hellforgedAvailable);
	}
}
