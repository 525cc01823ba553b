/*
 * Runs the map screen: it lays out the run's sections in a vertical strip, moves the player's
 * train along them and steps through the saved game sequence into and out of battles. Dependencies
 * arrive through NewProviderAvailable. Once the save manager is supplied, the screen queues
 * preloads, and the last preload's callback lets Initialize run. Initialize builds the section
 * list, places the train and then acts on the current sequence. Several flows share focus, scroll
 * and tween state: a coroutine that runs the whole time eases the content toward the focused
 * section, and animated focus changes hand their follow-up step to that coroutine as a one-shot
 * callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LansaLix;
using static LansaLix.AppManager;
using LansaLix.Audio;
using LansaLix.Loading;
using LansaLix.Logging;
using UnityEngine;

public sealed class MapScreen : UIScreen
{
	/// <summary>
	/// ChooseBranch casts these values to the int stored as the current branch. NoBranch is ignored
	/// there, so it means that no choice has been made.
	/// </summary>
	public enum BranchSelection
	{
		NoBranch = -1,

		LeftBranch = 0,

		RightBranch = 1
	}

	/// <summary>
	/// Every assignment is clamped into the section list. With 7 sections, setting 9 stores 6 and
	/// setting -3 stores 0.
	/// </summary>
	private int FocusedSection
	{
		get => _focusedSection;
		set => _focusedSection = Mathf.Clamp(value, 0, sections.Count - 1);
	}

	/// <summary>
	/// Falls back to 0 while no save manager has been supplied, the same as the branch below.
	/// </summary>
	private int CurrentSection => saveManager?.GetCurrentDistance() ?? 0;

	private int CurrentBranch => saveManager?.GetCurrentBranch() ?? 0;

	[SerializeField]
	private Camera mapCamera;

	[SerializeField]
	private MapPath mapPath;

	[SerializeField]
	private Transform content;

	[SerializeField]
	private MapPlayerTrain playerTrain;

	[SerializeField]
	private Transform sectionsRoot;

	[SerializeField]
	private MapPresenceTrainController mapPresenceTrainController;

	/// <summary>
	/// A fraction of the spacing between sections. HandleScrollWheel moves focus once the idle
	/// manual offset goes past it.
	/// </summary>
	[SerializeField]
	private float scrollThresholdSectionPct = 0.2f;

	/// <summary>
	/// A fraction of the section spacing that sets the larger threshold used while an animated
	/// scroll is still moving. It also scales the wheel step size.
	/// </summary>
	[SerializeField]
	private float scrollHigherThresholdSectionPct = 0.5f;

	/// <summary>
	/// Multiplies how far below 1 the scroll sensitivity is, which widens the threshold used while
	/// moving.
	/// </summary>
	[SerializeField]
	private float scrollHigherThresholdFactor = 100f;

	[SerializeField]
	private GameObject victoryAnimator;

	[SerializeField]
	[Tooltip("How long to wait between starting the victory animation and transitioning away from this screen. Independent of the actual anim time.")]
	private float victoryAnimationDelay;

	[SerializeField]
	private float postHellforgedVictoryDelay = 2f;

	[Space]
	[Header("Hellforged Animators")]
	[SerializeField]
	private GameObject preHellforgedBossAnimator;

	[SerializeField]
	private GameObject postHellforgedBossAnimator;

	[SerializeField]
	private GameObject hellforgedVictoryAnimator;

	private SaveManager saveManager;

	private RelicManager relicManager;

	private CheatScreen cheatScreen;

	private List<MapSection> sections = new List<MapSection>();

	private PubSubManager pubsubManager;

	private BattleModeManager battleModeManager;

	private GameStateManager gameStateManager;

	/// <summary>
	/// Set in Initialize when the save reports the player is not alive. It hides the train, skips
	/// sequence handling and section input, blocks UI navigation and allows free scrolling.
	/// </summary>
	private bool spectatorMode;

	/// <summary>
	/// Set only by the RelicChoice preload callback. CanInitialize stays false until then.
	/// </summary>
	private bool loadingDone;

	/// <summary>
	/// Stays true after the first live initialization, so a later spectator initialization leaves
	/// the train and animators as they were.
	/// </summary>
	private bool hasInitializedForRun;

	private int _focusedSection;

	/// <summary>
	/// Smooth time passed to Mathf.SmoothDamp each frame.
	/// </summary>
	private const float SCROLL_DURATION = 0.35f;

	/// <summary>
	/// Distance in content local units within which the pending scrollCallback fires.
	/// </summary>
	private const float SCROLL_CALLBACK_DISTANCE = 10f;

	private Coroutine scrollCoroutine;

	private float scrollVelocityY = 0f;

	/// <summary>
	/// One-shot follow-up set by an animated FocusOnSection. A newer animated focus replaces it, so
	/// the earlier follow-up never runs.
	/// </summary>
	private Action scrollCallback;

	/// <summary>
	/// Manual wheel offset added to the focused section's scroll position. Every focus change
	/// resets it to 0.
	/// </summary>
	private float _scrollTargetYOffset;

	private bool _scrollingToSection;

	/// <summary>
	/// Wheel input gathered while an animated scroll is in flight, compared against the wider
	/// threshold.
	/// </summary>
	private float _scrollAmountWhileMoving;

	private bool allowManualScrolling;

	private bool hasSeenWelcomeMessage;

	/// <summary>
	/// A single slot for delayed transition calls. Each new call kills the previous one first, so
	/// only the latest pending step can fire. OnDestroy also kills it.
	/// </summary>
	private Tween mapTransitionTween;

	/// <summary>
	/// A lazily filled cache of the four animator objects. See GetAllAnimatorGameObjects.
	/// </summary>
	private List<GameObject> activeAnimatorGameObjects = new List<GameObject>();

	protected override void Start()
	{
		base.Start();
		// The scroll loop runs for the screen's lifetime and is stopped in OnDestroy.
		scrollCoroutine = StartCoroutine(ScrollCoroutine());
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Undoes what NewProviderAvailable, Initialize and InitializeSections registered: cheats
		// under the "MapScreen" tag, signal listeners, the pending tween and the train sound loop.
		if (scrollCoroutine != null)
		{
			StopCoroutine(scrollCoroutine);
		}
		cheatScreen?.RemoveCheats("MapScreen");
		battleModeManager?.BattleModeLevelTimerStartedSignal.RemoveListener(HandleBattleModeLevelTimerStarted);
		saveManager?.gameSequenceChangedSignal.RemoveListener(HandleGameSequenceChange);
		mapTransitionTween?.Kill();
		soundManager?.StopAllSfxByTag("TrainLoop");
		foreach (MapSection section in sections)
		{
			section.BranchChosenSignal.RemoveListener(ChooseBranch);
			section.NodeVisitedSignal.RemoveListener(RefreshActiveSection);
		}
	}

	public override ScreenName GetScreenName()
	{
		return ScreenName.Map;
	}

	public override ScreenManager.ScreenPriority GetScreenPriority()
	{
		return ScreenManager.ScreenPriority.Bottom;
	}

	public override bool AllowUINavigation()
	{
		return base.AllowUINavigation() && !spectatorMode;
	}

	public override void OnInputModeChanged(InputDeviceType newDeviceID, InputDeviceType previousDeviceID)
	{
		base.OnInputModeChanged(newDeviceID, previousDeviceID);
		GetActiveSectionUI()?.OnInputModeChanged(newDeviceID, previousDeviceID);
	}

	public override void NewProviderAvailable(IProvider newProvider)
	{
		base.NewProviderAvailable(newProvider);
		DepInjector.MapProvider(newProvider, ref soundManager);
		DepInjector.MapProvider(newProvider, ref relicManager);
		DepInjector.MapProvider(newProvider, ref pubsubManager);
		DepInjector.MapProvider(newProvider, ref gameStateManager);
		// The preload tasks and the sequence listener are set up only when this call reports that
		// it mapped a save manager.
		if (DepInjector.MapProvider(newProvider, ref saveManager))
		{
			ShowLoadingScreenForMapAssets();
			saveManager.gameSequenceChangedSignal.AddListener(HandleGameSequenceChange);
		}
		DepInjector.MapProvider(newProvider, ref battleModeManager);
		// Cheats are registered only when this provider supplies the cheat screen. They all use
		// the "MapScreen" tag that OnDestroy removes.
		if (!DepInjector.MapProvider(newProvider, ref cheatScreen))
		{
			return;
		}
		cheatScreen.AddCheat("Next node", "MapScreen", delegate
		{
			Cheat_AdjustDistance(1);
		});
		cheatScreen.AddCheat("Previous node", "MapScreen", delegate
		{
			Cheat_AdjustDistance(-1);
		});
		cheatScreen.AddCheat("Final node", "MapScreen", delegate
		{
			// Jumps to the last distance. Without a save manager the run length falls back to 1,
			// which gives distance 0.
			Cheat_SetDistance((saveManager?.GetRunLength() ?? 1) - 1);
		});
		cheatScreen.AddCheat("Reset node", "MapScreen", delegate
		{
			saveManager.ResetNode();
			RefreshActiveSection();
		});
		// Any non-zero branch becomes 0 and branch 0 becomes 1, then the whole map is set up again
		// at the same distance.
		cheatScreen.AddCheat("Change sides", "MapScreen", delegate
		{
			SaveManager targetSaveManager = saveManager;
			int branch;
			if (saveManager.GetCurrentBranch() != 0)
			{
				branch = 0;
			}
			else
			{
				branch = 1;
			}
			targetSaveManager.SetCurrentBranch(branch);
			SetUpAtCurrentDistance();
		});
		cheatScreen.AddCheat("Event Manipulation", "MapScreen", cheatScreen.OpenEventDialog, closeCheatScreenOnTrigger: false);
	}

	/// <summary>
	/// Each frame the content Y is eased toward the target, then after the yield the remaining gap
	/// is checked. When it is within SCROLL_CALLBACK_DISTANCE, the pending callback runs once and
	/// is cleared. If the target is already close when a callback is set, the callback runs on the
	/// next frame.
	/// </summary>
	private IEnumerator ScrollCoroutine()
	{
		while (true)
		{
			float currentY = content.localPosition.y;
			currentY = Mathf.SmoothDamp(currentY, GetScrollTargetY(), ref scrollVelocityY, SCROLL_DURATION);
			SetScroll(currentY);
			yield return null;
			if (!(Mathf.Abs(content.localPosition.y - GetScrollTargetY()) > SCROLL_CALLBACK_DISTANCE))
			{
				scrollCallback?.Invoke();
				scrollCallback = null;
			}
		}
	}

	private float GetScrollTargetY()
	{
		// Returns 0 for an index at or past the end, for example while the section list is still
		// empty.
		if (FocusedSection >= sections.Count)
		{
			return 0f;
		}
		return sections[FocusedSection].ScrollPosition + _scrollTargetYOffset;
	}

	private void ShowLoadingScreenForMapAssets()
	{
		// Only the RelicChoice task carries the callback that sets loadingDone and retries
		// initialization.
		LoadingScreen.AddTask(new PreloadAdditiveScreen(ScreenName.Minimap));
		LoadingScreen.AddTask(new PreloadAdditiveScreen(ScreenName.Dialog));
		LoadingScreen.AddTask(new PreloadAdditiveScreen(ScreenName.Reward));
		LoadingScreen.AddTask(new PreloadAdditiveScreen(ScreenName.Draft));
		LoadingScreen.AddTask(new PreloadAdditiveScreen(ScreenName.Deck));
		LoadingScreen.AddTask(new PreloadAdditiveScreen(ScreenName.RelicChoice, delegate
		{
			loadingDone = true;
			TryInitialize();
		}));
	}

	protected override bool CanInitialize()
	{
		// Initialization waits for the base checks, four managers and the finished preloads.
		// Sound, game state and cheat managers are not checked here.
		if (base.CanInitialize() && saveManager != null && relicManager != null && pubsubManager != null && battleModeManager != null)
		{
			return loadingDone;
		}
		return false;
	}

	protected override void Initialize()
	{
		Log.Verbose(LogGroups.Gameflow, "Entered Map");
		base.Initialize();
		spectatorMode = !saveManager.IsAlive();
		if (!spectatorMode)
		{
			hasInitializedForRun = true;
		}
		// The train visibility and animator reset run on every live initialization, but on a
		// spectator initialization only before any live one has happened.
		if (!spectatorMode || !hasInitializedForRun)
		{
			playerTrain.gameObject.SetActive(!spectatorMode);
			foreach (GameObject animatorGameObject in GetAllAnimatorGameObjects())
			{
				animatorGameObject.SetActive(false);
			}
		}
		// Spectators can scroll at once. Live players get scrolling only at a branch choice or at
		// a reached destination.
		allowManualScrolling = spectatorMode;
		hasSeenWelcomeMessage = false;
		if (!spectatorMode)
		{
			if (saveManager.IsMultiplayerRun())
			{
				playerTrain.SetLabel(new TrainUser
				{
					Name = saveManager.GetAnalyticsUserFriendlyName(),
					ShowMultiplayerHighlight = PlatformServices.ShouldHighlightPlayerInMultiplayer(saveManager.GetAnalyticsUserId())
				});
			}
			else
			{
				playerTrain.HideLabel();
			}
			if (saveManager.NeedToShowOffMutators)
			{
				RelicManager.DelayedDisplayRequest.Dispatch(RewardType.Mutator);
			}
		}
		// Map audio is skipped entirely in the Victory state. Overworld music also requires a live
		// player who is not at the pre-Hellforged boss.
		if (saveManager.GetVictorySectionState() != SaveManager.VictorySectionState.Victory)
		{
			if (!spectatorMode && saveManager.GetVictorySectionState() != SaveManager.VictorySectionState.PreHellforgedBoss)
			{
				soundManager.PlayMusic("Overworld");
				soundManager.TransitionToSnapshot("Map");
			}
			soundManager.PlayAllSfxByTag("TrainLoop");
			soundManager.StopAllSfxByTag("FlameLoop");
		}
		InitializeSections();
		// Forcing LeavingBattle makes HandleCurrentGameSequence run TransitionOutOfBattle.
		// SetUpBranchChoice then goes straight to TransitionIntoSection because the victory state
		// is not NotReached. The train heads to Leaving, reaches DestinationReached and plays
		// ShowVictorySequence.
		if (!spectatorMode && saveManager.GetVictorySectionState() == SaveManager.VictorySectionState.Victory)
		{
			saveManager.SetGameSequence(SaveData.GameSequence.LeavingBattle, writeToFile: true);
		}
		// The path needs the built section list before SetUpAtCurrentDistance places the train on
		// it.
		mapPath.Initialize(sections);
		SetUpAtCurrentDistance();
		battleModeManager.BattleModeLevelTimerStartedSignal.AddListener(HandleBattleModeLevelTimerStarted);
		mapPresenceTrainController.Initialize(pubsubManager, saveManager);
		if (!spectatorMode)
		{
			List<CardState> cardStates = saveManager.GetDeckState();
			relicManager.ApplyCardStateModifiers(cardStates);
			HandleCurrentGameSequence();
		}
		// Runs for spectators too. HandleChallengeResults drops the answer if the map screen is no
		// longer active.
		saveManager.CheckChallengeResults(HandleChallengeResults);
	}

	/// <summary>
	/// Used as the close callback for the welcome dialog and the run-opening screen, so the whistle
	/// plays before the flow resumes.
	/// </summary>
	private void HandleOpeningGameSequence()
	{
		soundManager.PlaySfx("Train_Whistle");
		HandleCurrentGameSequence();
	}

	/// <summary>
	/// At section 0, the one-time prompts are tried in order: welcome, run opening, mutators, pact
	/// shards. The first one that shows stops the chain, and its close callback re-enters this
	/// method so the next prompt is checked. The welcome prompt clears the run-opening and mutator
	/// flags. Only once no prompt shows does the saved sequence pick the transition. Sequences not
	/// listed here, such as TransitioningIntoSection, do nothing.
	/// </summary>
	private void HandleCurrentGameSequence()
	{
		if (!screenManager.GetScreenActive(ScreenName.Map))
		{
			return;
		}
		SaveData.GameSequence gameSequence = saveManager.GetGameSequence();
		if (CurrentSection != 0 || (!TryShowWelcomeMessage() && !TryShowRunOpeningInfo() && !TryShowMutators() && !TryShowPactShardsFirstPlayed()))
		{
			if (gameSequence == SaveData.GameSequence.Initial)
			{
				SetUpBranchChoice();
			}
			else if (gameSequence == SaveData.GameSequence.BattleIntro)
			{
				TransitionIntoBattle();
			}
			else if (gameSequence == SaveData.GameSequence.LeavingBattle)
			{
				TransitionOutOfBattle();
			}
			else if (gameSequence == SaveData.GameSequence.DestinationReached)
			{
				HandleDestinationReached();
			}
		}
	}

	/// <summary>
	/// Snaps everything to the saved state with no animation. Freeze and scenario state are
	/// refreshed, focus is set on the current distance, and a live player's train is placed and
	/// attached to the current section.
	/// </summary>
	private void SetUpAtCurrentDistance()
	{
		RefreshSections();
		ResetFocusedSection();
		if (!spectatorMode)
		{
			playerTrain.SetPosition(new MapPath.SectionPos(CurrentSection, GetTravelStateForGameSequence(saveManager.GetGameSequence()), CurrentBranch, 0.5f));
			MovePlayerTrainToSection(CurrentSection);
		}
	}

	/// <summary>
	/// Initial and LeavingBattle place the train at the section entrance. Every other sequence
	/// places it at the visited node.
	/// </summary>
	private MapPath.TravelState GetTravelStateForGameSequence(SaveData.GameSequence gameSequence)
	{
		if (gameSequence == SaveData.GameSequence.Initial || gameSequence == SaveData.GameSequence.LeavingBattle)
		{
			return MapPath.TravelState.Entering;
		}
		return MapPath.TravelState.Visiting;
	}

	/// <summary>
	/// The train ends up attached to the target section only. A target outside the list removes it
	/// from every section.
	/// </summary>
	private void MovePlayerTrainToSection(int targetSection)
	{
		for (int i = 0; i < sections.Count; i++)
		{
			if (i == targetSection)
			{
				sections[i].AddTrain(playerTrain);
			}
			else
			{
				sections[i].RemoveTrain(playerTrain);
			}
		}
	}

	/// <summary>
	/// The train drives to the section exit. On arrival it either loads the battle or, when the
	/// save has no scenario, completes the battle at once and runs the out-of-battle flow in place.
	/// </summary>
	private void TransitionIntoBattle()
	{
		SoundManager.StopMusicSignal.Dispatch(0f);
		if (saveManager.GetCurrentScenarioData().GetDifficulty() == ScenarioDifficulty.Boss)
		{
			SoundManager.PlayMusicStingerSignal.Dispatch("Node_BossBattle");
		}
		else
		{
			SoundManager.PlayMusicStingerSignal.Dispatch("Node_Battle");
		}
		float moveDuration = playerTrain.MoveToPosition(new MapPath.SectionPos(CurrentSection, MapPath.TravelState.Leaving, CurrentBranch, 0.5f), delegate
		{
			if (saveManager.HasCurrentScenario())
			{
				LoadScenario();
				soundManager.StopAllSfxByTag("TrainLoop");
				soundManager.PlaySfx("UI_BattleIntroStart");
			}
			else
			{
				saveManager.BattleComplete();
				saveManager.SetGameSequence(SaveData.GameSequence.LeavingBattle);
				SetUpAtCurrentDistance();
				TransitionOutOfBattle();
			}
		});
		if (moveDuration > 0f)
		{
			// Hands the train to the next section slightly before the move ends. With a move of 2
			// s and a movement factor of 1, the lead is 0.2 s, so the switch happens at 1.8 s.
			float sectionSwitchLeadTime = saveManager.GetBalanceData().GetAnimationTimingData().mapTrainMovementFactor * 0.2f;
			mapTransitionTween?.Kill();
			mapTransitionTween = DOVirtual.DelayedCall(moveDuration - sectionSwitchLeadTime, delegate
			{
				MovePlayerTrainToSection(CurrentSection + 1);
			});
		}
	}

	private void LoadScenario()
	{
		pubsubManager.UpdatePresence(new PubSubPresence
		{
			Event = PubSubPresence.PresenceEvent.BattleStart,
			BattleIndex = saveManager.GetCurrentDistance(),
			CurrentBranch = saveManager.GetCurrentBranch(),
			TrainHP = saveManager.GetTowerHP(),
			MaxTrainHP = saveManager.GetMaxTowerHP()
		});
		// End-game loading takes precedence over the battle intro. The check is repeated inside
		// the callback because an end-game task can be queued while the intro assets are loading.
		if (!LoadingScreen.HasTask<LoadEndGame>())
		{
			LoadingScreen.AddTask(new LoadBattleIntroAssets(saveManager.GetCurrentScenarioData(), LoadingScreen.DisplayStyle.FullScreen, delegate
			{
				if (!LoadingScreen.HasTask<LoadEndGame>())
				{
					screenManager.ShowScreen(ScreenName.BattleIntro);
				}
			}));
		}
	}

	/// <summary>
	/// Focus first snaps to the previous section without animation, then scrolls with animation to
	/// the current distance. Once the scroll settles, the current section is unfrozen with an
	/// animation before the branch choice is offered. At distance 0 the previous index clamps to 0.
	/// </summary>
	private void TransitionOutOfBattle()
	{
		playerTrain.SetPosition(new MapPath.SectionPos(CurrentSection, MapPath.TravelState.Entering, CurrentBranch, 0.5f));
		GetActiveSectionUI()?.ToggleBranchChoiceUI(enable: false);
		FocusOnSection(CurrentSection - 1);
		ResetFocusedSection(animate: true, delegate
		{
			if (CoreUtil.INRANGE(CurrentSection, 0, sections.Count - 1))
			{
				sections[CurrentSection].AnimateUnfreezeSection(SetUpBranchChoice);
			}
			else
			{
				SetUpBranchChoice();
			}
		});
	}

	/// <summary>
	/// A choice is offered only when the current distance has more than one branch and the victory
	/// section is not reached. The relic manager may pick one at once. If it returns NoBranch,
	/// ChooseBranch ignores it and the choice waits for a section's BranchChosenSignal.
	/// </summary>
	private void SetUpBranchChoice()
	{
		playerTrain.SetPosition(new MapPath.SectionPos(CurrentSection, MapPath.TravelState.Entering, CurrentBranch, 0.5f));
		RunState runState = saveManager.GetRunState();
		int numBranchesAtDistance = runState.GetNumBranchesAtDistance(runState.GetCurrentDistance());
		if (numBranchesAtDistance > 1 && saveManager.GetVictorySectionState() == SaveManager.VictorySectionState.NotReached)
		{
			allowManualScrolling = true;
			GetActiveSectionUI().ToggleBranchChoiceUI(enable: true);
			ChooseBranch(relicManager.GetAutoselectTrainPathSelection(numBranchesAtDistance));
		}
		else
		{
			TransitionIntoSection();
		}
	}

	private void TransitionIntoSection()
	{
		saveManager.SetGameSequence(SaveData.GameSequence.TransitioningIntoSection);
		allowManualScrolling = false;
		SaveManager.VictorySectionState victorySectionState = saveManager.GetVictorySectionState();
		// Once the victory section is reached, the train heads to Leaving instead of visiting a node.
		MapPath.TravelState travelState = ((victorySectionState == SaveManager.VictorySectionState.NotReached) ? MapPath.TravelState.Visiting : MapPath.TravelState.Leaving);
		MapTrain.RouteModification routeModification = MapTrain.RouteModification.None;
		float startDelay = 0f;
		// The pre-Hellforged boss route stops halfway. A Hellforged victory starts halfway after
		// postHellforgedVictoryDelay, so the two moves together cover the section.
		if (victorySectionState == SaveManager.VictorySectionState.PreHellforgedBoss)
		{
			TriggerPreHellforgedFx();
			routeModification = MapTrain.RouteModification.EndHalfway;
		}
		else if (victorySectionState == SaveManager.VictorySectionState.Victory && saveManager.GetVictoryType() == SaveManager.VictoryType.Hellforged)
		{
			startDelay = postHellforgedVictoryDelay;
			postHellforgedBossAnimator.gameObject.SetActive(true);
			soundManager.PlaySfx("UI_PostHellforgedBoss");
			routeModification = MapTrain.RouteModification.StartHalfway;
		}
		else if (victorySectionState == SaveManager.VictorySectionState.Victory)
		{
			soundManager.PlaySfx("UI_PyreIgnite");
		}
		float moveDuration = playerTrain.MoveToPosition(new MapPath.SectionPos(CurrentSection, travelState, CurrentBranch, 0.5f), delegate
		{
			// The arrival step is dropped if the map screen has closed or the run is gone while
			// the train was moving.
			if (screenManager.GetScreenActive(ScreenName.Map) && saveManager.HasRun())
			{
				saveManager.SetGameSequence(SaveData.GameSequence.DestinationReached);
				HandleDestinationReached();
			}
		}, routeModification, startDelay);
		float percentTraveledIntoSectionToTriggerMapNode = saveManager.GetBalanceData().GetAnimationTimingData().percentTraveledIntoSectionToTriggerMapNode;
		// Fires the pending node partway through the move. For example, a 3 s move with a fraction
		// of 0.6 triggers it at 1.8 s. A fraction of 1 or more leaves the trigger to
		// HandleDestinationReached on arrival.
		if (GetActiveSectionUI() != null && GetActiveSectionUI().CanTriggerPendingNodeEarly() && percentTraveledIntoSectionToTriggerMapNode < 1f)
		{
			mapTransitionTween?.Kill();
			mapTransitionTween = DOVirtual.DelayedCall(moveDuration * percentTraveledIntoSectionToTriggerMapNode, delegate
			{
				GetActiveSectionUI()?.TryTriggerPendingNode();
			});
		}
	}

	private void HandleDestinationReached()
	{
		if (!screenManager.GetScreenActive(ScreenName.Map))
		{
			return;
		}
		switch (saveManager.GetVictorySectionState())
		{
		case SaveManager.VictorySectionState.PreHellforgedBoss:
			ShowPreHellforgedBossSequence();
			break;
		case SaveManager.VictorySectionState.Victory:
			ShowVictorySequence();
			break;
		// A normal node stop: scrolling returns, the active section is refreshed and refocused
		// without animation, any pending node is triggered, and the battle-mode Hellforged check
		// runs.
		default:
			allowManualScrolling = true;
			RefreshActiveSection();
			ResetFocusedSection();
			GetActiveSectionUI()?.TryTriggerPendingNode();
			CheckForBattleModeHellforgedSequence(battleModeManager.BattleModeLevelIndex);
			break;
		}
	}

	private bool TryShowWelcomeMessage()
	{
		// Shown only before the FTUE scenario has been seen, and once per initialization because
		// Initialize clears hasSeenWelcomeMessage. It also clears the run-opening and mutator
		// flags, so those prompts are skipped afterwards.
		if (!saveManager.GetHasSeenFtueScenario() && !hasSeenWelcomeMessage)
		{
			screenManager.ShowDialog(new Dialog.Data
			{
				style = Dialog.Style.Logo,
				content = OneTimeMessageUtil.GetLocalizedText(OneTimeMessage.Welcome),
				button1Text = "FTUE_Welcome_ButtonLabel".Localize(),
				callbackClose = HandleOpeningGameSequence
			});
			saveManager.MarkOneTimeMessageComplete(OneTimeMessage.Welcome);
			saveManager.NeedToShowRunOpeningInfo = false;
			saveManager.NeedToShowOffMutators = false;
			hasSeenWelcomeMessage = true;
			return true;
		}
		return false;
	}

	private bool TryShowPactShardsFirstPlayed()
	{
		if (!saveManager.HasSeenOneTimeMessage(OneTimeMessage.FirstPactShardsPlayed) && saveManager.ShowPactCrystals())
		{
			RectTransform crystalCountTransform = (screenManager.GetScreen(ScreenName.Hud) as Hud)?.GetCrystalCountTransform();
			// Without a HUD crystal count to outline, the message is neither shown nor marked
			// complete, so later passes try it again.
			if (crystalCountTransform == null)
			{
				return false;
			}
			screenManager.ShowDialog(new Dialog.Data
			{
				content = OneTimeMessageUtil.GetLocalizedText(OneTimeMessage.FirstPactShardsPlayed),
				anchor = Dialog.Anchor.Center,
				showOverlay = false,
				callbackClose = HandleCurrentGameSequence
			}, new CutoutOverlay.Data
			{
				targetRectTransform = crystalCountTransform,
				outline = true
			});
			saveManager.MarkOneTimeMessageComplete(OneTimeMessage.FirstPactShardsPlayed);
			return true;
		}
		return false;
	}

	private bool TryShowRunOpeningInfo()
	{
		if (saveManager.NeedToShowRunOpeningInfo)
		{
			screenManager.ShowScreen(ScreenName.RunOpening);
			// The flag is cleared right after the screen is requested. Completing the screen
			// resumes the flow through HandleOpeningGameSequence.
			screenManager.OnScreenCompleted(ScreenName.RunOpening, delegate
			{
				HandleOpeningGameSequence();
			});
			saveManager.NeedToShowRunOpeningInfo = false;
			return true;
		}
		return false;
	}

	private bool TryShowMutators()
	{
		// Each mutator is wrapped as a reward and shown on the Reward screen. The title key
		// depends on whether the run is multiplayer, and completing the screen resumes the
		// sequence.
		if (saveManager.NeedToShowOffMutators && saveManager.GetMutatorCount() > 0)
		{
			List<IRewardDisplayable> rewards = new List<IRewardDisplayable>();
			foreach (RelicState mutator in saveManager.GetMutators())
			{
				rewards.Add(new RelicDisplayedAsReward(mutator, RewardType.Mutator));
			}
			screenManager.ShowScreen(ScreenName.Reward, delegate(IScreen screen)
			{
				string text = (saveManager.IsMultiplayerRun() ? "ScreenReward_MutatorTitle" : "ScreenChallengeDetails_Mutators");
				(screen as RewardScreen).ShowDisplayableRewards(rewards, GrantableRewardData.Source.None, text, showMultipleRewardsAtOnce: true, null, "bottomButton", collectOnEscape: true);
			});
			saveManager.NeedToShowOffMutators = false;
			screenManager.OnScreenCompleted(ScreenName.Reward, delegate
			{
				HandleCurrentGameSequence();
			});
			return true;
		}
		return false;
	}

	private List<GameObject> GetAllAnimatorGameObjects()
	{
		// Filled on the first call, then the same list is returned. Initialize uses it to hide all
		// four animators.
		if (activeAnimatorGameObjects.Count > 0)
		{
			return activeAnimatorGameObjects;
		}
		activeAnimatorGameObjects.Add(victoryAnimator);
		activeAnimatorGameObjects.Add(preHellforgedBossAnimator);
		activeAnimatorGameObjects.Add(postHellforgedBossAnimator);
		activeAnimatorGameObjects.Add(hellforgedVictoryAnimator);
		return activeAnimatorGameObjects;
	}

	private void ShowPreHellforgedBossSequence()
	{
		// Loads the boss scenario after a fixed delay. The depart relic effects are applied at
		// once, not when the delay ends.
		mapTransitionTween?.Kill();
		mapTransitionTween = DOVirtual.DelayedCall(1.4f, delegate
		{
			LoadScenario();
		});
		relicManager.ApplyDepartDestinationRelicEffects();
	}

	private void TriggerPreHellforgedFx()
	{
		soundManager.PlaySfx("UI_PreHellforgedBoss");
		preHellforgedBossAnimator.SetActive(true);
	}

	private void ShowVictorySequence()
	{
		if (saveManager.GetVictoryType() == SaveManager.VictoryType.Hellforged)
		{
			hellforgedVictoryAnimator.gameObject.SetActive(true);
		}
		victoryAnimator.gameObject.SetActive(true);
		mapTransitionTween?.Kill();
		// Ends the game after the configured delay, whatever the animation length. The reason is
		// BattleModeVictory in battle mode and None otherwise.
		mapTransitionTween = DOVirtual.DelayedCall(victoryAnimationDelay, delegate
		{
			gameStateManager.EndGame(saveManager.IsBattleMode() ? GameStateManager.EndGameReason.BattleModeVictory : GameStateManager.EndGameReason.None);
		});
	}

	/// <summary>
	/// Handed to every section in InitializeSections as its depart action. It marks BattleIntro,
	/// locks the current section's nodes and the next section's battle node, and scrolls back to
	/// the current distance before driving into battle.
	/// </summary>
	private void DepartDestination()
	{
		relicManager.ApplyDepartDestinationRelicEffects();
		saveManager.SetGameSequence(SaveData.GameSequence.BattleIntro);
		CoreSignals.HideAllTooltips.Dispatch();
		DisableNodesInActiveSection();
		ResetFocusedSection(animate: true, TransitionIntoBattle);
	}

	private void InitializeSections()
	{
		sections.Clear();
		// Children are taken in hierarchy order, including inactive ones, so a section that was
		// hidden earlier can be kept again.
		MapSection[] componentsInChildren = sectionsRoot.GetComponentsInChildren<MapSection>(true);
		int runLength = saveManager.GetRunLength();
		int lastDistance = runLength - 1;
		float sectionOffsetY = 0f;
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			MapSection mapSection = componentsInChildren[i];
			// The first runLength children and always the last child are kept. With 10 children
			// and a run length of 6, children 0–5 and 9 stay and 6–8 are hidden. Child 9 becomes
			// sections[6] but is initialized with index 9.
			bool isActive = i <= lastDistance || i == componentsInChildren.Length - 1;
			mapSection.gameObject.SetActive(isActive);
			if (!isActive)
			{
				continue;
			}
			sections.Add(mapSection);
			mapSection.Initialize(i, mapCamera, saveManager, screenManager, battleModeManager, DepartDestination);
			mapSection.BranchChosenSignal.AddListener(ChooseBranch);
			mapSection.NodeVisitedSignal.AddListener(RefreshActiveSection);
			// Sections stack downward. With heights of 500, section 0 sits at 0 with scroll
			// position 200, and section 1 sits at -500 with scroll position 700.
			GameObjectUtil.SetAnchoredPosition(mapSection.GetComponent<RectTransform>(), float.NaN, -sectionOffsetY, float.NaN);
			mapSection.ScrollPosition = sectionOffsetY + mapSection.Height * 0.4f;
			sectionOffsetY += mapSection.Height;
			// Links the child just before this one in hierarchy order, whether or not that child
			// was kept.
			if (componentsInChildren.HasIndex(i - 1))
			{
				componentsInChildren[i - 1].NextBattleNode = mapSection.PreviousBattleNode;
			}
			// Shows the button hint only on child 1, and only before the FTUE scenario has been
			// seen.
			bool toggleHint = !saveManager.GetHasSeenFtueScenario() && i == 1;
			mapSection.PreviousBattleNode.OrNull()?.ToggleButtonHint(toggleHint);
		}
	}

	private void RefreshSections()
	{
		RunState runState = saveManager.GetRunState();
		RunData runData = saveManager.GetRunData();
		int lastDistance = saveManager.GetRunLength() - 1;
		int currentDistance = 0;
		int lastUnfrozenSection = int.MaxValue;
		// Spectators keep distance 0 and an unlimited unfrozen limit, so no section is frozen. A
		// live player leaving a battle also has the current section frozen, so
		// TransitionOutOfBattle can unfreeze it with an animation.
		if (!spectatorMode)
		{
			currentDistance = saveManager.GetCurrentDistance();
			lastUnfrozenSection = currentDistance;
			if (saveManager.GetGameSequence() == SaveData.GameSequence.LeavingBattle)
			{
				lastUnfrozenSection--;
			}
		}
		for (int i = 0; i < sections.Count; i++)
		{
			MapSection mapSection = sections[i];
			mapSection.SetFrozen(i > lastUnfrozenSection);
			mapSection.RefreshNodes(currentDistance, spectatorMode);
			if (i > 0)
			{
				mapSection.RefreshPreviousBattleNode(currentDistance, sections[i - 1].HasTouchedAllNodesOnBranch(), spectatorMode);
			}
			// Section i shows the scenario at distance i - 1, marked complete when that distance
			// is below the current one. At distance 3, sections 1–3 get distances 0–2 as complete
			// and section 4 gets distance 3 as not complete. Section 0 and sections past
			// lastDistance + 1 get no scenario.
			if (i > 0 && i <= lastDistance + 1)
			{
				int scenarioDistance = i - 1;
				NodeDistanceData distanceData = runData.GetDistanceData(scenarioDistance);
				int scenarioIndex = runState.GetScenarioIndex(scenarioDistance);
				ScenarioData scenarioData = distanceData.GetScenarioData(scenarioIndex);
				mapSection.SetScenario(scenarioData, scenarioDistance < currentDistance);
			}
			else
			{
				mapSection.SetScenario(null, false);
			}
		}
	}

	/// <summary>
	/// An animated reset locks manual scrolling until some later step turns it back on.
	/// </summary>
	private void ResetFocusedSection(bool animate = false, Action callback = null)
	{
		if (animate)
		{
			allowManualScrolling = false;
		}
		FocusOnSection(saveManager.GetCurrentDistance(), animate, callback);
	}

	/// <summary>
	/// Marks only the focused section and clears any manual offset. An animated focus defers
	/// OnScrollComplete until the coroutine reaches the target. A non-animated focus snaps the
	/// content and completes at once.
	/// </summary>
	private void FocusOnSection(int section, bool animate = false, Action callback = null)
	{
		FocusedSection = section;
		for (int i = 0; i < sections.Count; i++)
		{
			sections[i].SetFocused(i == FocusedSection);
		}
		_scrollTargetYOffset = 0f;
		_scrollAmountWhileMoving = 0f;
		_scrollingToSection = false;
		if (animate)
		{
			CoreSignals.HideAllTooltips.Dispatch();
			_scrollingToSection = true;
			scrollCallback = delegate
			{
				_scrollingToSection = false;
				OnScrollComplete(callback);
			};
		}
		else
		{
			SetScroll(GetScrollTargetY());
			OnScrollComplete(callback);
		}
	}

	private void OnScrollComplete(Action callback = null)
	{
		// Clears the stored selection before the navigation layer moves to the focused section,
		// then runs the caller's step.
		MapSection focusedMapSection = sections.GetValueOrDefault(FocusedSection);
		focusedMapSection.PreviouslySelectedUI = null;
		SetNavigationLayer(focusedMapSection);
		callback?.Invoke();
	}

	private void HandleScrollWheel(float scrollDeltaInput)
	{
		// Needs at least two sections for the spacing. The scroll range runs from the first
		// section to the one at the run length without the Hellforged boss.
		float sectionSpacing = sections[1].ScrollPosition - sections[0].ScrollPosition;
		float minScrollPosition = sections[0].ScrollPosition;
		float maxScrollPosition = sections[saveManager.GetRunLengthWithoutHellforgedBoss()].ScrollPosition;
		float scrollStep = sectionSpacing * scrollHigherThresholdSectionPct / 2.94f;
		float scrollDelta = scrollDeltaInput * scrollStep * InputManager.ScrollSensitivity * -1f;
		// While an animated scroll is moving, input is only gathered. With a spacing of 500, a
		// fraction of 0.5, a factor of 100 and a sensitivity of 0.8, the threshold is 500 × 0.5 ×
		// (1 + 0.2 × 100) = 5250. With a sensitivity of 1 or more it is 250.
		if (_scrollingToSection)
		{
			_scrollAmountWhileMoving += scrollDelta;
			float sensitivityFactor = 1f + Mathf.Max(0f, 1f - InputManager.ScrollSensitivity) * scrollHigherThresholdFactor;
			float movingThreshold = sectionSpacing * scrollHigherThresholdSectionPct * sensitivityFactor;
			if (Mathf.Abs(_scrollAmountWhileMoving) > movingThreshold)
			{
				AdjustFocusedSection((_scrollAmountWhileMoving > 0f) ? 1 : (-1));
			}
			return;
		}
		// The overshoot past the range is removed from the offset. A target of 150 with a minimum
		// of 200 adds 50 back. Past the threshold, focus steps one section and FocusOnSection
		// resets the offset to 0.
		_scrollTargetYOffset += scrollDelta;
		float clampedTargetY = Mathf.Clamp(GetScrollTargetY(), minScrollPosition, maxScrollPosition);
		_scrollTargetYOffset -= GetScrollTargetY() - clampedTargetY;
		if (Mathf.Abs(_scrollTargetYOffset) > sectionSpacing * scrollThresholdSectionPct)
		{
			AdjustFocusedSection((_scrollTargetYOffset > 0f) ? 1 : (-1));
		}
	}

	private void SetScroll(float targetY)
	{
		GameObjectUtil.SetLocalPosition(content, float.NaN, targetY, float.NaN);
	}

	private MapSection GetActiveSectionUI(int offset = 0)
	{
		if (saveManager == null)
		{
			return null;
		}
		// An offset of 1 gives the next section. Returns null without a save manager or when the
		// index is outside the list.
		int index = saveManager.GetCurrentDistance() + offset;
		if (!sections.HasIndex(index))
		{
			return null;
		}
		return sections[index];
	}

	private void RefreshActiveSection()
	{
		int currentDistance = saveManager.GetCurrentDistance();
		MapSection activeSectionUI = GetActiveSectionUI();
		if (activeSectionUI != null)
		{
			activeSectionUI.RefreshNodes(currentDistance, spectatorMode);
			// The next section's battle node depends on whether every node on the active branch
			// has been touched, so it is refreshed together with the active section.
			GetActiveSectionUI(1)?.RefreshPreviousBattleNode(currentDistance, activeSectionUI.HasTouchedAllNodesOnBranch(), spectatorMode);
			screenManager.SelectDefaultGameObject();
		}
		else
		{
			Log.Error(LogGroups.Gameplay, $"Refreshing the map with no active section! Distance: {currentDistance}");
		}
	}

	private void DisableNodesInActiveSection()
	{
		GetActiveSectionUI()?.DisableNodeInteraction();
		GetActiveSectionUI(1)?.DisablePreviousBattleNodeInteraction();
	}

	private void AdjustFocusedSection(int direction)
	{
		// Clamped to the run length here and to the last list index by FocusedSection. This lets
		// the ±64 Home and End steps land on the ends.
		int section = Mathf.Clamp(FocusedSection + direction, 0, saveManager.GetRunLength());
		FocusOnSection(section, animate: true);
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (!spectatorMode)
		{
			// A live player's input goes first to the active section, which is told whether relics
			// allow path selection, and then to the next section.
			MapSection activeSectionUI = GetActiveSectionUI();
			if (activeSectionUI != null && activeSectionUI.ApplyInputAsActiveSection(mapping, triggeredUI, triggeredMappingID, relicManager.GetMapPathSelectionAllowed()))
			{
				return true;
			}
			MapSection nextSectionUI = GetActiveSectionUI(1);
			if (nextSectionUI != null && nextSectionUI.ApplyInputAsNextSection(mapping, triggeredUI, triggeredMappingID))
			{
				return true;
			}
		}
		if (triggeredMappingID == InputManager.Controls.Cheat || triggeredMappingID == InputManager.Controls.Feedback)
		{
			screenManager.HandleCommonInputs(triggeredMappingID);
		}
		if (allowManualScrolling)
		{
			switch (triggeredMappingID)
			{
			case InputManager.Controls.ScrollUp:
				AdjustFocusedSection(-1);
				break;
			case InputManager.Controls.ScrollDown:
				AdjustFocusedSection(1);
				break;
			case InputManager.Controls.Home:
				AdjustFocusedSection(-64);
				break;
			case InputManager.Controls.End:
				AdjustFocusedSection(64);
				break;
			case InputManager.Controls.ScrollWheel:
				HandleScrollWheel(mapping.data.GetPos().y);
				break;
			}
		}
		// Returns true on every path, so this screen consumes all input it receives.
		return true;
	}

	private void ChooseBranch(BranchSelection branchIndex)
	{
		// Branch choice is only accepted while the sequence is still Initial or LeavingBattle.
		// TransitionIntoSection changes the sequence, so a second pick is ignored.
		if (branchIndex != BranchSelection.NoBranch && (saveManager.GetGameSequence() == SaveData.GameSequence.LeavingBattle || saveManager.GetGameSequence() == SaveData.GameSequence.Initial))
		{
			GetActiveSectionUI().ToggleBranchChoiceUI(enable: false);
			// Analytics are recorded on the current section before the branch is stored. The
			// presence update afterwards reports the distance minus one.
			sections[CurrentSection].AnalyticsTrackMapChoice(branchIndex);
			saveManager.SetCurrentBranch((int)branchIndex);
			TransitionIntoSection();
			SoundManager.PlaySfxSignal.Dispatch("Node_ChooseSide");
			CoreSignals.HideAllTooltips.Dispatch();
			pubsubManager.UpdatePresence(new PubSubPresence
			{
				Event = PubSubPresence.PresenceEvent.MapChoice,
				BattleIndex = saveManager.GetCurrentDistance() - 1,
				CurrentBranch = saveManager.GetCurrentBranch(),
				TrainHP = saveManager.GetTowerHP(),
				MaxTrainHP = saveManager.GetMaxTowerHP()
			});
		}
	}

	private void HandleChallengeResults(ChallengeResultsData challengeResults)
	{
		if (challengeResults == null || !screenManager.GetScreenActive(ScreenName.Map))
		{
			return;
		}
		ChallengeResultsData.BattleEndCount[] battleEndCounts = challengeResults.GetBattleEndCount();
		foreach (ChallengeResultsData.BattleEndNames item in challengeResults.GetBattleEndNames())
		{
			int battleIndex = item.GetBattleIndex();
			// Entries with index 99 are skipped. Each remaining entry takes the count with a
			// matching index, or 0 when there is none or the count array is null. The index is
			// then clamped into the section list.
			if (battleIndex == 99)
			{
				continue;
			}
			int endCount = 0;
			if (battleEndCounts != null)
			{
				foreach (ChallengeResultsData.BattleEndCount battleEndCount in battleEndCounts)
				{
					if (battleEndCount.GetBattleIndex() == battleIndex)
					{
						endCount = battleEndCount.GetCount();
						break;
					}
				}
			}
			Log.Verbose(LogGroups.Gameplay, $"ChallengeResultsData for battle {battleIndex}: {item.GetNames().Print(", ")}");
			battleIndex = Mathf.Clamp(battleIndex, 0, sections.Count - 1);
			sections[battleIndex].OrNull()?.SetRunResults(item, endCount);
		}
	}

	private void HandleBattleModeLevelTimerStarted(int battleIndex)
	{
		RefreshActiveSection();
		CheckForBattleModeHellforgedSequence(battleIndex);
	}

	private void CheckForBattleModeHellforgedSequence(int battleModeIndex)
	{
		// Runs the pre-Hellforged effects and boss load only when the Hellforged DLC is enabled
		// for this run and the battle-mode index equals the run length.
		if (saveManager.IsDlcEnabledForCurrentRun(DLC.Hellforged) && battleModeIndex == saveManager.GetRunLength())
		{
			TriggerPreHellforgedFx();
			ShowPreHellforgedBossSequence();
		}
	}

	private void Cheat_AdjustDistance(int adjustment)
	{
		if (saveManager != null)
		{
			Cheat_SetDistance(saveManager.GetCurrentDistance() + adjustment);
		}
	}

	private void Cheat_SetDistance(int distance)
	{
		if (saveManager == null)
		{
			return;
		}
		// Clamped to the section list. Nothing happens when the distance does not change.
		// Otherwise the save moves to LeavingBattle at the new distance, rewards are regenerated
		// and the map is set up again.
		distance = Mathf.Clamp(distance, 0, sections.Count - 1);
		if (distance != saveManager.GetCurrentDistance())
		{
			saveManager.SetGameSequence(SaveData.GameSequence.LeavingBattle, writeToFile: true);
			saveManager.GetRunState().SetDistance(distance);
			saveManager.GenerateRewardsForCurrentDistance();
			Log.Debug(LogGroups.Gameplay, $"Now at node distance: {distance}");
			SetUpAtCurrentDistance();
			GetActiveSectionUI()?.AnimateUnfreezeSection(null);
			SetUpBranchChoice();
			saveManager.ResetNode();
			RefreshActiveSection();
		}
	}

	public void EmoteMessageReceived(Sprite sprite, string playerName)
	{
		// An emote from the local player animates the player's own train. Others go to that
		// player's presence train, and unknown names are ignored.
		if (saveManager.GetAnalyticsUserFriendlyName() == playerName)
		{
			playerTrain?.AnimateEmote(sprite);
			return;
		}
		MapPresenceTrain userTrain = mapPresenceTrainController?.GetUserTrain(playerName);
		if (userTrain == null)
		{
			return;
		}
		userTrain.AnimateEmote(sprite);
	}

	private void HandleGameSequenceChange()
	{
		// On GameOver the player train's tweens are stopped.
		if (saveManager != null && saveManager.GetGameSequence() == SaveData.GameSequence.GameOver)
		{
			playerTrain?.KillTweens();
		}
	}

	protected override IGameUIComponent GetUISelectableOnLayerChange(bool restorePrevious)
	{
		// Nothing is selected while manual scrolling is off, for example during scripted train
		// moves.
		if (!allowManualScrolling)
		{
			return null;
		}
		return base.GetUISelectableOnLayerChange(restorePrevious);
	}
}
