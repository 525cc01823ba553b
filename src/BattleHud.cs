/*
 * Drives the battle HUD: energy, pile counters, the next-turn resource displays and the end-turn
 * button. Managers arrive through dependency injection; their signals are subscribed in
 * NewProviderAvailable and unsubscribed in OnDestroy. Screen input is routed through HUD buttons
 * in a fixed priority. Whether the end-turn button is active comes from EndTurnButtonState, which
 * combines four independent blocking flags. Each handler that changes a flag calls
 * UpdateEndTurnButton to recompute the button.
 */
using System.Collections.Generic;
using DG.Tweening;
using LansaLix;
using LansaLix.Audio;
using UnityEngine;

public sealed class BattleHud : MonoBehaviour, IClient
{
	#region SUB TYPES

	#region END TURN BUTTON STATE
	/// <summary>
	/// Each flag blocks the end-turn button on its own, so separate systems can block it without
	/// overriding each other.
	/// </summary>
	private sealed class EndTurnButtonState
	{
		public bool isInCombatPhase = false;
		public bool isSelectingCardToFreeze = false;
		public bool isPlayingCardAnim = false;
		public bool isDoingAutoplay = false; // Set to true when autoplaying the battle
		
		/// <summary>
		/// The button is active only when all four flags are false. For example, if combat allows
		/// ending the turn but a card-to-freeze selection is open, the button stays inactive.
		/// </summary>
		public bool ShouldBeActive() => isInCombatPhase == false && isSelectingCardToFreeze == false && isPlayingCardAnim == false && isDoingAutoplay == false;
	}
	#endregion

	#endregion
	
	/// <summary>
	/// These transforms switch between their normal and alternative dimensions to show or hide the
	/// HUD.
	/// </summary>
	[SerializeField] private List<TransformResizer> transformsToAnimateIn;
	
	[SerializeField] private EnergyUI energyUI;
	[SerializeField] private EndTurnUI endTurnButton;
	[SerializeField] private CardPileCountUI deckUI;
	[SerializeField] private CardPileCountUI discardUI;
	[SerializeField] private CardPileCountUI exhaustedUI;
	[SerializeField] private CardPileCountUI eatenUI;

	[SerializeField] private GameObject exhaustedUIRoot;
	[SerializeField] private GameObject eatenUIRoot;
	[SerializeField] private ParticleSystem reshuffleVFX;

	[SerializeField] private BattleResourceIncreaseDisplay energyIncreaseUI;
	[SerializeField] private BattleResourceIncreaseDisplay cardIncreaseUI;


	private EndTurnButtonState endTurnButtonState = new EndTurnButtonState();

	private ScreenManager screenManager;
	private CardManager cardManager;
	private CombatManager combatManager;
	private PlayerManager playerManager;
	private SoundManager soundManager;
	private BattleModeManager battleModeManager;


	private void Start()
	{
		//Depinjection
		DepInjector.AddClient(this);
		
		//Signals
		CardAnimator.CardAddedAnimationStarted.AddListener(HandleCardAddedAnimationStarted);
		CardAnimator.CardAddedAnimationFinished.AddListener(HandleCardAddedAnimationFinished);
	}

	/// <summary>
	/// The null-conditional calls cover managers that were never provided, so their signals were
	/// never subscribed.
	/// </summary>
	private void OnDestroy()
	{
		//Depinjection
		DepInjector.RemoveClient(this);
		//Signals
		screenManager?.screenChangedSignal.RemoveListener(HandleScreenChanged);
		cardManager?.cardPilesChangedSignal.RemoveListener(HandleCardPilesChangedSignal);
		cardManager?.handSelectionUIActive.RemoveListener(HandleHandSelectionUIActive);
		cardManager?.deckShuffledSignal.RemoveListener(HandleDeckShuffle);
		combatManager?.combatPhaseSignal.RemoveListener(HandleCombatPhaseSignal);
		combatManager?.monsterTurnPlayerHasControlSignal.RemoveListener(HandleCombatPlayerControlSignal);
		combatManager?.energyNextTurnChangedSignal.RemoveListener(HandleEnergyNextTurnChanged);
		combatManager?.cardDrawNextTurnChangedSignal.RemoveListener(HandleCardDrawNextTurnChanged);
		playerManager?.energyChangedSignal.RemoveListener(HandleEnergyChanged);
		battleModeManager?.BattleModeAutoplaySignal.RemoveListener(HandleBattleModeAutoplay);
		
		CardAnimator.CardAddedAnimationStarted.RemoveListener(HandleCardAddedAnimationStarted);
		CardAnimator.CardAddedAnimationFinished.RemoveListener(HandleCardAddedAnimationFinished);

		// DOKill(false) stops running tweens without jumping them to their end values.
		transformsToAnimateIn.ForEach(t => t.DOKill(false));
	}

	/// <summary>
	/// Inactive applies the alternative dimensions and active removes them. With animate the change
	/// takes 0.5 s, otherwise it is instant. Showing eases out and hiding eases in, after the given
	/// delay.
	/// </summary>
	public void SetActive(bool active, bool animate = false, float delay = 0f)
	{
		Ease ease = active ? Ease.OutCubic : Ease.InCubic;
		transformsToAnimateIn.ForEach(t =>
		{
			t.ApplyAlternativeDimensions(!active, animate ? 0.5f : 0f, ease, delay);
		});
	}
	
	/// <summary>
	/// A faster 0.2 s hide with no delay, used for the kill cam.
	/// </summary>
	public void KillCamHide()
	{
		transformsToAnimateIn.ForEach(t =>
		{
			t.ApplyAlternativeDimensions(true, 0.2f, Ease.InCubic);
		});
	}

	#region Dependency Injection
	public void NewProviderAvailable(IProvider newProvider)
	{
		DepInjector.MapProvider(newProvider, ref soundManager);
		// MapProvider's return value is used as the signal to subscribe, so listeners are added
		// only when that manager is mapped from this provider.
		if (DepInjector.MapProvider(newProvider, ref screenManager))
		{
			screenManager.screenChangedSignal.AddListener(HandleScreenChanged);
		}

		if (DepInjector.MapProvider(newProvider, ref cardManager))
		{
			cardManager.cardPilesChangedSignal.AddListener(HandleCardPilesChangedSignal);
			cardManager.handSelectionUIActive.AddListener(HandleHandSelectionUIActive);
			cardManager.deckShuffledSignal.AddListener(HandleDeckShuffle);
		}

		if (DepInjector.MapProvider(newProvider, ref combatManager))
		{
			combatManager.combatPhaseSignal.AddListener(HandleCombatPhaseSignal);
			combatManager.monsterTurnPlayerHasControlSignal.AddListener(HandleCombatPlayerControlSignal);
			combatManager.energyNextTurnChangedSignal.AddListener(HandleEnergyNextTurnChanged);
			combatManager.cardDrawNextTurnChangedSignal.AddListener(HandleCardDrawNextTurnChanged);
		}

		if (DepInjector.MapProvider(newProvider, ref playerManager))
		{
			playerManager.energyChangedSignal.AddListener(HandleEnergyChanged);
		}

		if (DepInjector.MapProvider(newProvider, ref battleModeManager))
		{
			battleModeManager.BattleModeAutoplaySignal.AddListener(HandleBattleModeAutoplay);
		}
	}
	public void NewProviderFullyInstalled(IProvider newProvider) { }
	public void ProviderRemoved(IProvider removeProvider) { }
	#endregion

	/// <summary>
	/// The checks run in priority order, and the first control that takes the input consumes it and
	/// returns true. False tells the caller the HUD did not handle the input.
	/// </summary>
	public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI,
		InputManager.Controls triggeredMappingID)
	{
		if (energyIncreaseUI.ApplyScreenInput(triggeredUI, triggeredMappingID))
		{
			return true;
		}
		
		if (cardIncreaseUI.ApplyScreenInput(triggeredUI, triggeredMappingID))
		{
			return true;
		}

		if (deckUI.Button.TryTrigger(triggeredUI, triggeredMappingID))
		{
			OpenDeckScreen(DeckScreen.Mode.DrawPile);
			return true;
		}

		if (discardUI.Button.TryTrigger(triggeredUI, triggeredMappingID))
		{
			OpenDeckScreen(DeckScreen.Mode.DiscardPile);
			return true;
		}
		
		if (exhaustedUI.Button.TryTrigger(triggeredUI, triggeredMappingID))
		{
			OpenDeckScreen(DeckScreen.Mode.ExhaustedPile);
			return true;
		}
		
		if (eatenUI.Button.TryTrigger(triggeredUI, triggeredMappingID))
		{
			OpenDeckScreen(DeckScreen.Mode.EatenPile);
			return true;
		}

		if (endTurnButton.Button.TryTrigger(triggeredUI, triggeredMappingID))
		{
			EndTurn();
			return true;
		}

		return false;
	}

	private void OpenDeckScreen(DeckScreen.Mode deckMode)
	{
		soundManager.PlaySfx("UI_PlayButtonSelected_HUD");

		// The callback sets the deck mode once the Deck screen instance is available.
		screenManager.SetScreenActive(ScreenName.Deck, true, (screen) =>
		{
			((DeckScreen) screen).Setup(new DeckScreen.Params()
			{
				mode = deckMode
			});
		});
	}

	private void EndTurn()
	{
		// Input on an inactive button does nothing, so no blocking state can be bypassed by
		// triggering the button.
		if (!endTurnButton.Active)
		{
			return;
		}

		soundManager.PlaySfx("UI_EndTurn");
		combatManager.EndMonsterTurn();
	}

	private void HandleScreenChanged()
	{
		energyIncreaseUI.HandleScreenChanged();
		cardIncreaseUI.HandleScreenChanged();
	}

	private void HandleEnergyChanged(int energy)
	{
		endTurnButton.SetEnergy(energy);
		energyUI.SetEnergy(energy);
	}

	/// <summary>
	/// consumeCount is extracted but not shown.
	/// </summary>
	private void HandleCardPilesChangedSignal(CardManager.CardPileInformation cardPileInformation)
	{
		cardPileInformation.Extract(
			out int deckCount,
			out int consumeCount,
			out int discardCount,
			out int exhaustedCount,
			out int eatenCount);

		deckUI?.Set(deckCount);
		discardUI?.Set(discardCount);

		// Exhausted and eaten piles appear only when non-empty: a count of 0 hides the root, while
		// a count of 2 shows it with 2.
		exhaustedUIRoot?.SetActive(exhaustedCount > 0);
		exhaustedUI?.Set(exhaustedCount);
		eatenUIRoot?.SetActive(eatenCount > 0);
		eatenUI?.Set(eatenCount);
	}
	
	private void HandleEnergyNextTurnChanged(BattleResourceIncreaseDisplay.Data data)
	{
		GameObjectUtil.OrNull(energyIncreaseUI)?.Set(data);
	}
	
	private void HandleCardDrawNextTurnChanged(BattleResourceIncreaseDisplay.Data data)
	{
		GameObjectUtil.OrNull(cardIncreaseUI)?.Set(data);
	}

	#region End Turn Button State Management

		private void UpdateEndTurnButton()
		{
			endTurnButton?.SetActive(endTurnButtonState.ShouldBeActive());
		}

		private void HandleCombatPhaseSignal(CombatManager.Phase phase)
		{
			// The phase value is ignored; the flag is recomputed from CombatManager so that both
			// signals agree.
			endTurnButtonState.isInCombatPhase = !combatManager.ShouldShowEndTurnButton();
			UpdateEndTurnButton();
		}
		
		private void HandleCombatPlayerControlSignal(bool playerHasControl)
		{
			endTurnButtonState.isInCombatPhase = !combatManager.ShouldShowEndTurnButton();
			UpdateEndTurnButton();
		}

		/// <summary>
		/// Autoplay unsubscribes the phase and control signals, so nothing shown here clears
		/// isDoingAutoplay again. It also stops energy updates and leaves the display at 0.
		/// </summary>
		private void HandleBattleModeAutoplay()
		{
			combatManager?.combatPhaseSignal.RemoveListener(HandleCombatPhaseSignal);
			combatManager?.monsterTurnPlayerHasControlSignal.RemoveListener(HandleCombatPlayerControlSignal);

			endTurnButtonState.isDoingAutoplay = true;
			UpdateEndTurnButton();

			playerManager?.energyChangedSignal.RemoveListener(HandleEnergyChanged);
			HandleEnergyChanged(0);
		}
		
		private void HandleHandSelectionUIActive(bool active)
		{
			endTurnButtonState.isSelectingCardToFreeze = active;
			UpdateEndTurnButton();
		}
		
		private void HandleDeckShuffle(bool initialShuffle)
		{
			// Only reshuffles after the first shuffle play the VFX.
			if (initialShuffle == false)
			{
				GameObjectUtil.OrNull(reshuffleVFX)?.Play();
			}
		}

		public IGameUIComponent GetDefaultGameUISelectable()
		{
			return endTurnButton.Button;
		}

		public Vector3 GetDiscardPileLocation()
		{
			return discardUI.cardAnimationAnchor.position;
		}

		public Vector3 GetDrawPileLocation()
		{
			return deckUI.cardAnimationAnchor.position;
		}
		
		public Vector3 GetEatenPileLocation()
		{
			return eatenUI.cardAnimationAnchor.position;
		}
		
		/// <summary>
		/// The card-animation anchor is the target for flying cards, and the center anchor is used
		/// for other placement.
		/// </summary>
		public Vector3 GetConsumePileLocation(bool forCardAnimation = true)
		{
			if (forCardAnimation)
			{
				return exhaustedUI.cardAnimationAnchor.position;
			}
			else
			{
				return exhaustedUI.centerAnchor.position;
			}
		}
		
		/// <summary>
		/// Every start blocks the end-turn button, however many cards are already animating.
		/// </summary>
		public void HandleCardAddedAnimationStarted(int currentAddedCardsCount)
		{
			endTurnButtonState.isPlayingCardAnim = true;
			UpdateEndTurnButton();
		}
		
		public void HandleCardAddedAnimationFinished(int currentAddedCardsCount)
		{
			// Only a count of 0 unblocks the button. For example, counts of 2 and 1 keep it
			// blocked, and 0 releases it.
			if (currentAddedCardsCount == 0)
			{
				endTurnButtonState.isPlayingCardAnim = false;
				UpdateEndTurnButton();
			}
		}
		#endregion
}
