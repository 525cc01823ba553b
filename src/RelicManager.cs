/*
 * Gathers every relic in play, the hero manager's blessings followed by the save manager's relics,
 * and runs their effects at each game event: turn and combat phases, card plays, draws and
 * discards, status changes, spawns and tower damage. Each Apply or Get method rebuilds that relic
 * list and keeps the effects of one interface type. Most of them also check AreConditionsTrue
 * against cardStatistics and a preview-mode gate. They then either yield the effect's coroutine
 * between timing delays or fold its result into a running value. Managers arrive through
 * NewProviderAvailable and are copied into a shared relicEffectParams, which seeds the per-call
 * params objects. Trigger-count and exhaust counters build up as relics are registered, and
 * ResetRelicCounters clears them when the save game resets.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;
using TMPro;

/// <summary>
/// Registers itself as a provider in Start and receives its managers as a client. It also hears
/// character events from the hero and monster managers through ICharacterNotifications.
/// </summary>
public sealed class RelicManager : MonoBehaviour, ICharacterNotifications, IProvider, IClient
{
	/// <summary>
	/// Carries the full relic list, the new relic and the team. The relic is null when
	/// ApplyEndOfBattleRelicEffects dispatches a refresh. OnRelicAdded listens while this instance
	/// is alive.
	/// </summary>
	public static Signal<List<RelicState>, RelicState, Team.Type> RelicAdded = new Signal<List<RelicState>, RelicState, Team.Type>();
	/// <summary>
	/// Dispatched by NotifyRelicTriggered except for covenant-sourced effects. OnRelicTriggered
	/// forwards it to every registered IRelicNotifications.
	/// </summary>
	public static Signal<RelicState, IRelicEffect> RelicTriggered = new Signal<RelicState, IRelicEffect>();
	public static Signal<RewardType> DelayedDisplayRequest = new Signal<RewardType>();
	
	[SerializeField] private AllGameData allGameData = null;

	/// <summary>
	/// Read from the save manager on every access, so each wait uses whichever timing set is active
	/// when it starts.
	/// </summary>
	private BalanceData.TimingData ActiveTiming { get { return saveManager.GetActiveTiming(); } }
	private SaveManager saveManager = null;
	private ScreenManager screenManager = null;
	private MonsterManager monsterManager = null;
	private HeroManager heroManager = null;
	private CardManager cardManager = null;
	private RoomManager roomManager = null;
	private PlayerManager playerManager = null;
	private CombatManager combatManager = null;
	private PopupNotificationManager popupNotificationManager = null;

	/// <summary>
	/// Built fresh on every read, hero blessings first and then saved relics, so effect order in
	/// every loop below follows that order. If neither manager is mapped yet the list is empty and
	/// every Apply method does nothing. Each foreach walks its own snapshot, so relics added while
	/// a coroutine is suspended join only the next call.
	/// </summary>
	private List<RelicState> CurrentRelics
	{
		get
		{
			var currentRelics = new List<RelicState>();
			
			if (heroManager)
			{
				currentRelics.AddRange(heroManager.GetHeroBlessings());
			}
			if (saveManager)
			{
				currentRelics.AddRange(saveManager.GetAllRelics());
			}

			return currentRelics;
		}
	}
	/// <summary>
	/// Listeners told of added and triggered relics. AddRelicNotifications keeps the list free of
	/// duplicates.
	/// </summary>
	private List<IRelicNotifications> relicNotifications = new List<IRelicNotifications>();
	/// <summary>
	/// Extra fire count per character trigger, summed across registered relics by
	/// UpdateTriggerFireCountModifier and read through GetTriggerFireCountModifier.
	/// ResetRelicCounters clears it.
	/// </summary>
	private Dictionary<CharacterTriggerData.Trigger, int> triggerFireCountModifiers = new Dictionary<CharacterTriggerData.Trigger, int>();
	/// <summary>
	/// Card trigger types for which ShouldIgnoreFireCountModification reports true. Each entry
	/// appears once.
	/// </summary>
	private List<CardTriggerType> excludedCardTriggersFromCountModifiers = new List<CardTriggerType>();
	private CardStatistics cardStatistics = null;
	/// <summary>
	/// Shared base parameters. Start sets relicManager and NewProviderAvailable fills in the
	/// managers. Most methods seed a per-call derived params object from it. Where a local variable
	/// carries the same name, this.relicEffectParams means the shared one.
	/// </summary>
	private RelicEffectParams relicEffectParams = new RelicEffectParams();
	/// <summary>
	/// Running sum of RelicEffectModifyPlayCountForExhaust modifiers from registered relics.
	/// ResetRelicCounters sets it back to zero.
	/// </summary>
	private int playCountForExhaustModifier;
	/// <summary>
	/// Scratch list used only inside ApplyTowerDamageTakenModifiedRelicEffects, which clears it at
	/// its start and end.
	/// </summary>
	private List<ITowerDamageTakenModifiedRelicEffect> toProcessTowerDamageRelicEffects = new List<ITowerDamageTakenModifiedRelicEffect>();
	/// <summary>
	/// Params from the latest ApplyEndOfTurnPreDiscardRelicEffects run. GetShouldDiscardHand reads
	/// its outDiscardHand, so that coroutine has to run first.
	/// </summary>
	private EndTurnPreHandDiscardRelicEffectParams cachedEndTurnPreHandDiscardRelicEffectParams = null;
	
	private void Start()
	{
		AppManager.LogManagerStartBegin( this.GetType() );
		
		// Set before registering as a provider, so every params object seeded later can reach this
		// manager.
		relicEffectParams.relicManager = this;

		DepInjector.AddProvider( this );

		// The signals are static fields shared across instances, and OnDestroy removes these same
		// listeners.
		RelicAdded.AddListener( OnRelicAdded );
		RelicTriggered.AddListener( OnRelicTriggered );

		AppManager.LogManagerStartEnd( this.GetType() );
	}

	private void OnDestroy()
	{
		// Undoes each subscription made in Start and NewProviderAvailable. The null-conditional
		// calls cover managers that were never mapped.
		DepInjector.Remove<RelicManager>( this );
		RelicAdded.RemoveListener( OnRelicAdded );
		RelicTriggered.RemoveListener( OnRelicTriggered );
		cardStatistics?.onIncrementedSignal.RemoveListener( OnStatIncremented );
		cardStatistics?.onEndDurationSignal.RemoveListener( OnStatDurationSignal );
		heroManager?.RemoveCharactersNotification( this );
		monsterManager?.RemoveCharactersNotification( this );
	}

	/// <summary>
	/// Requires saveManager to be mapped. The same holds for every method below that checks preview
	/// mode.
	/// </summary>
	public bool PreviewMode { get { return saveManager.PreviewMode; } }

	/// <summary>
	/// Adding the same listener twice is ignored, so each listener hears an event once.
	/// </summary>
	public void AddRelicNotifications( IRelicNotifications notifications )
	{
		if ( !relicNotifications.Contains( notifications ) )
		{
			relicNotifications.Add( notifications );
		}
	}

	/// <summary>
	/// Removing a listener that was never added does nothing.
	/// </summary>
	public void RemoveRelicNotifications( IRelicNotifications notifications )
	{
		relicNotifications.Remove( notifications );
	}

	/// <summary>
	/// Handles every RelicAdded dispatch. A null newRelic skips all relic-specific work below and
	/// only forwards the event to listeners.
	/// </summary>
	void OnRelicAdded( List<RelicState> relics, RelicState newRelic, Team.Type team )
	{
		// ApplyRelicAcquiredRelicEffect sets the acquire flag, so acquire effects fire once per
		// relic even if the same relic is dispatched again.
		if (  newRelic != null && newRelic.GetAcquireTriggered() == false )
		{
			Log.Verbose( LogGroups.Gameplay, string.Format( "Blessing {0} added to {1}", newRelic.GetAssetName(), team ) );
			ApplyRelicAcquiredRelicEffect( newRelic );
        }

		if ( newRelic != null )
		{
			// The checks run per effect: a relic with two card-modifier effects rebuilds the
			// deck's modifiers twice. A relic with a merchant effect re-sets gold to its current
			// value.
			foreach ( var relicEffect in newRelic.GetEffects() )
			{
				if ( relicEffect is ICardModifierRelicEffect )
				{
					// reset the card state once per effect that refreshes card modifiers
					var deck = saveManager.GetDeckState();
					// Null-checks the relic, then rebuilds each deck card from every current
					// relic, not only the new one.
					ApplyCardStateModifiers( newRelic, deck );
				}
				if (relicEffect is IMerchantRelicEffect merchantRelicEffect)
				{
					// refresh the gold multiplier which run progress modified rules may have changed
					saveManager.SetGold(saveManager.GetGold(), false);
				}
			}

			// Only relics dispatched for the Monsters team feed the trigger-count and exhaust
			// counters here. Saved relics are also registered when the save manager arrives.
			if ( team == Team.Type.Monsters )
			{
				RegisterRelic( newRelic );
			}
		}
		
		// Listeners hear of the relic only after its effects and counters have been processed.
		relicNotifications.ForEach( rn => rn.RelicAddedNotification( relics, newRelic, team ) );
	}

	void OnRelicTriggered( RelicState relic, IRelicEffect triggeredEffect )
	{
		relicNotifications.ForEach( rn => rn.RelicTriggeredNotification( relic, triggeredEffect ) );
	}

	/// <summary>
	/// A "static" relic is one that always exists, and not one based on current combat state
	/// So, this is for effects that are applied at each battle, not ones generated/added at runtime
	/// e.g.  an effect on a card played through a creatures UseAbility -- this doesn't exist as a relic on the saveManager
	/// through allGameData would not have it as an effect
	/// </summary>
	private void RegisterRelic( RelicState relicState )
	{
		// Both counters only grow. Registering the same relic twice adds its modifiers twice until
		// ResetRelicCounters clears them.
		UpdateTriggerFireCountModifier( relicState );
		UpdatePlayCountForExhaustModifier( relicState );
	}

	/// <summary>
	/// Bound to the save game reset signal in NewProviderAvailable. It clears the counters but does
	/// not register any relic again.
	/// </summary>
	public void ResetRelicCounters()
	{
		triggerFireCountModifiers.Clear();
		excludedCardTriggersFromCountModifiers.Clear();
		playCountForExhaustModifier = 0;
	}

	/// <summary>
	/// Example: one effect giving +1 to a single trigger and another giving +2 to all triggers
	/// leave that trigger at 3 and every other trigger at 2.
	/// </summary>
	private void UpdateTriggerFireCountModifier( RelicState relicState )
	{
		foreach ( var effect in relicState.GetEffects() )
		{
			// Conditions are checked only at registration. An effect whose conditions fail then
			// adds nothing until its relic is registered again.
			if ( effect is RelicEffectModifyTriggerCount timingRelicEffect && timingRelicEffect.AreConditionsTrue( cardStatistics ) )
			{
				bool allTriggers = timingRelicEffect.GetAllTriggers();
				int triggerCountModifier = timingRelicEffect.GetTriggerCountModifier();
				CharacterTriggerData.Trigger trigger = timingRelicEffect.GetTrigger();
				if ( !allTriggers )
				{
					if ( triggerFireCountModifiers.ContainsKey( trigger ) )
					{
						triggerFireCountModifiers[trigger] += timingRelicEffect.GetTriggerCountModifier();
					}
					else
					{
						triggerFireCountModifiers.Add( trigger, timingRelicEffect.GetTriggerCountModifier() );
					}
				}
				else
				{
					// NOTE: Disallowing this for now because there is no need for it and we already exclude spawn num trigger partially due to original version of relic doing so
					// We could exclude those ones here as well, but this is cleaner as it makes it clear why it was there
					if ( trigger == CharacterTriggerData.Trigger.OnSpawnNotFromCard || trigger == CharacterTriggerData.Trigger.OnUnscaledSpawn )
					{
						// Skips the whole effect, including its excluded card triggers below.
						continue;
					}
					// Covers every value of the enum, so GetTriggerFireCountModifier returns the
					// added amount for any trigger.
					foreach ( CharacterTriggerData.Trigger triggerEnum in System.Enum.GetValues( typeof( CharacterTriggerData.Trigger ) ) )
					{
						trigger = triggerEnum;
						if ( triggerFireCountModifiers.ContainsKey( trigger ) )
						{
							triggerFireCountModifiers[trigger] += timingRelicEffect.GetTriggerCountModifier();
						}
						else
						{
							triggerFireCountModifiers.Add( trigger, timingRelicEffect.GetTriggerCountModifier() );
						}
					}
				}

				// Exclusions are collected from any effect whose conditions held, whether it
				// targets one trigger or all of them.
				foreach ( CardTriggerType cardTrigger in timingRelicEffect.GetExcludedCardTriggers() )
				{
					if ( !excludedCardTriggersFromCountModifiers.Contains( cardTrigger ) )
					{
						excludedCardTriggersFromCountModifiers.Add( cardTrigger );
					}
				}
			}
		}
	}

	/// <summary>
	/// Reflects every relic registered since the last reset.
	/// </summary>
	public bool ShouldIgnoreFireCountModification( CardTriggerType cardTrigger )
	{
		return excludedCardTriggersFromCountModifiers.Contains( cardTrigger );
	}

	private void UpdatePlayCountForExhaustModifier( RelicState relicState )
	{
		foreach ( var effect in relicState.GetEffects() )
		{
			// Example: two registered effects with modifiers 1 and 2 make
			// GetPlayCountForExhaustModifier return 3.
			if ( effect is RelicEffectModifyPlayCountForExhaust powersRelicEffect && powersRelicEffect.AreConditionsTrue( cardStatistics ) )
			{
				playCountForExhaustModifier += powersRelicEffect.GetModifier();
			}
		}
	}

	void OnStatIncremented( CardState affectedCard, CardStatistics.TrackedValueType trackedValueType )
	{
	}

	/// <summary>
	/// Does nothing in preview mode. Otherwise it shows a default-coloured general popup with the
	/// character passed as its source.
	/// </summary>
	public void ShowRelicActivated( Sprite relicSprite, string displayText, CharacterUI source )
	{
		if ( saveManager.PreviewMode == true )
		{
			return;
		}

		PopupNotificationUI.NotificationData data = new PopupNotificationUI.NotificationData 
		{
			sprite = relicSprite,
			text = displayText,
			colorType = ColorDisplayData.ColorType.Default,
			source = PopupNotificationUI.Source.General
		};

		popupNotificationManager.ShowNotification( data, source );
	}

	/// <summary>
	/// Same as the character overload, but marks the popup as coming from a room and passes the
	/// room state as its source.
	/// </summary>
	public void ShowRelicActivated( Sprite relicSprite, string displayText, RoomState source )
	{
		if (saveManager.PreviewMode)
		{
			return;
		}
		
		PopupNotificationUI.NotificationData data = new PopupNotificationUI.NotificationData 
		{
			sprite = relicSprite,
			text = displayText,
			colorType = ColorDisplayData.ColorType.Default,
			source = PopupNotificationUI.Source.Room
		};

		popupNotificationManager.ShowNotification( data, source );
	}
    
	/// <summary>
	/// Runs every effect of type T that passes the preview gate, its conditions and TestEffect. The
	/// start-of-turn delay is waited once, before the first effect that fires, and not at all if
	/// none fire. Example with two passing effects A and B: start delay, pre-fire, A, post-fire,
	/// pre-fire, B, post-fire.
	/// </summary>
	public IEnumerator ApplyTimingRelicEffects<T>(RelicEffectParams relicEffectParams) where T : ITurnTimingRelicEffect 
	{
		bool hasFiredInitialWait = false;
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is T relicEffect && ( relicEffect.CanApplyInPreviewMode || !saveManager.PreviewMode ) )
				{
					if ( relicEffect.AreConditionsTrue( cardStatistics ) && relicEffect.TestEffect( relicEffectParams ) )
					{
						if (!hasFiredInitialWait)
						{
							hasFiredInitialWait = true;
							yield return CoreUtil.WaitForSecondsOrBreak( ActiveTiming.RelicEffectStartOfTurnDelay );
						}
						yield return CoreUtil.WaitForSecondsOrBreak( ActiveTiming.RelicEffectPreFire );
						yield return relicEffect.ApplyEffect( relicEffectParams );
						yield return CoreUtil.WaitForSecondsOrBreak( ActiveTiming.RelicEffectPostFire );
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs floor-rearrange effects for one character with no delays between them. The local params
	/// carry that character and shadow the shared field.
	/// </summary>
	public IEnumerator CharacterFloorRearranged(CharacterState characterState)
	{
		var relicEffectParams = new CharacterRelicEffectParams(this.relicEffectParams)
		{
			characterState = characterState
		};
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IFloorRearrangeRelicEffect floorRearrangeRelicEffect && ( floorRearrangeRelicEffect.CanApplyInPreviewMode || !saveManager.PreviewMode ) )
				{
					if ( floorRearrangeRelicEffect.AreConditionsTrue( cardStatistics ) && floorRearrangeRelicEffect.TestEffect( relicEffectParams ) )
					{
						yield return floorRearrangeRelicEffect.ApplyEffect( relicEffectParams );
					}
				}
			}
		}
		
	}

	/// <summary>
	/// The purge pass runs first and without condition checks. Start-of-run effects therefore run
	/// after the starter deck has been purged.
	/// </summary>
	public void ApplyStartOfRunRelicEffects(ref List<CardData> startOfRunShowcaseCards)
	{
		foreach ( var purgeDeckPowersRelicEffect in GetRelicEffects<IPurgeDeckRelicEffect>() )
		{
			purgeDeckPowersRelicEffect.PurgeStarterDeck( relicEffectParams );
		}
		
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IStartOfRunRelicEffect powersRelicEffect && powersRelicEffect.AreConditionsTrue( cardStatistics ) )
				{
					powersRelicEffect.ApplyEffect( relicEffectParams );
					
					// Only the add-card-set effect adds showcase cards, writing into the caller's
					// list passed by ref.
					if ( powersRelicEffect is RelicEffectAddCardSetStartOfRun addCardSetStartOfRun )
					{
						addCardSetStartOfRun.CopyStartOfRunShowcaseCards( ref startOfRunShowcaseCards );
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs synchronously and with no preview-mode check, unlike the coroutine phases.
	/// </summary>
	public void ApplyDepartDestinationRelicEffects()
	{
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IDepartDestinationRelicEffect departDestinationRelicEffect && departDestinationRelicEffect.AreConditionsTrue( cardStatistics ) && departDestinationRelicEffect.TestEffect( relicEffectParams ) )
				{
					departDestinationRelicEffect.ApplyEffect( relicEffectParams );
				}
			}
		}
	}

	/// <summary>
	/// Same pattern as ApplyTimingRelicEffects without the one-time start delay. Each firing effect
	/// sits between a pre-fire and a post-fire wait.
	/// </summary>
	public IEnumerator ApplyStartOfCombatRelicEffects(RelicEffectParams relicEffectParams)
	{
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IStartOfCombatRelicEffect relicEffect && ( relicEffect.CanApplyInPreviewMode || !saveManager.PreviewMode ) )
				{
					if ( relicEffect.AreConditionsTrue( cardStatistics ) && relicEffect.TestEffect( relicEffectParams ) )
					{
						yield return CoreUtil.WaitForSecondsOrBreak( ActiveTiming.RelicEffectPreFire );
						yield return relicEffect.ApplyEffect( relicEffectParams );
						yield return CoreUtil.WaitForSecondsOrBreak( ActiveTiming.RelicEffectPostFire );
					}
				}
			}
		}
	}

	/// <summary>
	/// Sorters are chained: each receives the previous sorter's output through sortingParams. With
	/// no sorting effect, the input list comes back unchanged. No condition or preview checks
	/// apply.
	/// </summary>
	public List<CardState> ApplyDeckSortingRelicEffects(List<CardState> sortedDeck, DeckScreen.Mode deckScreenMode ) 
	{
		DeckSortingRelicEffectParams sortingParams = new DeckSortingRelicEffectParams(relicEffectParams)
                                            		{
                                            			sortedDeck = sortedDeck,
                                            			deckScreenMode = deckScreenMode
                                            		};

		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is ISortDeckRelicEffect relicEffect )
				{
					sortingParams.sortedDeck = relicEffect.SortDeck( sortingParams );
				}
			}
		}

		return sortingParams.sortedDeck;
	}

	/// <summary>
	/// Unlike the other turn phases, only conditions and the preview gate decide here; there is no
	/// TestEffect call.
	/// </summary>
	public IEnumerator ApplyOnTurnStartRelicEffects(RelicEffectParams relicEffectParams )
	{
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IOnTurnStartRelicEffect relicEffect && ( relicEffect.CanApplyInPreviewMode || !saveManager.PreviewMode ) )
				{
					if ( relicEffect.AreConditionsTrue( cardStatistics ) )
					{
						yield return CoreUtil.WaitForSecondsOrBreak( ActiveTiming.RelicEffectPreFire );
						yield return relicEffect.ApplyEffect( relicEffectParams );
						yield return CoreUtil.WaitForSecondsOrBreak( ActiveTiming.RelicEffectPostFire );
					}
				}
			}
		}
	}

	/// <summary>
	/// Same per-effect waits and checks as the start-of-combat phase, run after the opening draw.
	/// </summary>
	public IEnumerator ApplyPostOpeningDrawRelicEffects(RelicEffectParams relicEffectParams)
	{
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IPostOpeningDrawRelicEffect relicEffect && ( relicEffect.CanApplyInPreviewMode || !saveManager.PreviewMode ) )
				{
					if ( relicEffect.AreConditionsTrue( cardStatistics ) && relicEffect.TestEffect( relicEffectParams ) )
					{
						yield return CoreUtil.WaitForSecondsOrBreak( ActiveTiming.RelicEffectPreFire );
						yield return relicEffect.ApplyEffect( relicEffectParams );
						yield return CoreUtil.WaitForSecondsOrBreak( ActiveTiming.RelicEffectPostFire );
					}
				}
			}
		}
	}

	/// <summary>
	/// Every RelicEffectAddPostBattleReward gets the caller's list inside the params, with no
	/// condition or preview checks. Nothing is returned, so results reach the caller only through
	/// that list.
	/// </summary>
	public void ApplyPostBattleRelicRewards( List<GrantableRewardData> postBattleRewards )
	{
		var postBattleRewardParams = new PostBattleRewardRelicEffectParams( relicEffectParams )
		                      		{
		                      			rewards = postBattleRewards
		                      		};

		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is RelicEffectAddPostBattleReward relicEffect )
				{
					relicEffect.AddPostBattleReward( postBattleRewardParams );
				}
			}
		}
	}
	
	/// <summary>
	/// Returns true as soon as any character-action effect passes its conditions, the preview gate
	/// and its test against the trigger.
	/// </summary>
	public bool HasEffectTrigger(CharacterTriggerData.Trigger trigger, CharacterState characterState, int paramInt)
	{
		// Built the same way as in ApplyCharacterTriggerRelicEffect, so both methods test effects
		// with the same trigger data.
		var relicEffectParams = new CharacterTriggerRelicEffectParams(this.relicEffectParams)
		{
			trigger = trigger,
			characterState = characterState,
			paramInt = paramInt
		};
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect.AreConditionsTrue( cardStatistics ) )
				{
					if ( !saveManager.PreviewMode || effect.CanApplyInPreviewMode )
					{
						if ( effect is ICharacterActionRelicEffect relicEffect && relicEffect.TestCharacterTriggerEffect( relicEffectParams ) )
						{
							return true;
						}
					}
				}
			}
		}
		return false;
	}
	
	
	/// <summary>
	/// Each passing effect sits between a pre-fire and a post-fire wait. NotifyRelicTriggered then
	/// reports it, so listeners hear of it only after its coroutine and the post delay finish.
	/// </summary>
	public IEnumerator ApplyCharacterTriggerRelicEffect(CharacterTriggerData.Trigger trigger, CharacterState characterState, int paramInt)
	{
		var relicEffectParams = new CharacterTriggerRelicEffectParams(this.relicEffectParams)
		{
			trigger = trigger,
			characterState = characterState,
			paramInt = paramInt
		};
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is ICharacterActionRelicEffect relicEffect && (relicEffect.CanApplyInPreviewMode || !saveManager.PreviewMode) )
				{
					if ( relicEffect.AreConditionsTrue( cardStatistics ) && relicEffect.TestCharacterTriggerEffect( relicEffectParams ) )
					{
						yield return CoreUtil.WaitForSecondsOrBreak( ActiveTiming.RelicEffectPreFire );
						yield return relicEffect.ApplyCharacterTriggerEffect( relicEffectParams );

						yield return CoreUtil.WaitForSecondsOrBreak( ActiveTiming.RelicEffectPostFire );
						
						NotifyRelicTriggered( relic, effect );
					}
				}
			}
		}
	}

	/// <summary>
	/// Uses the shared params directly rather than a per-call object, and reports each applied
	/// effect after its post-fire wait.
	/// </summary>
	public IEnumerator ApplyPostHeroGroupSpawnRelicEffect()
	{
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IPostHeroGroupSpawnRelicEffect relicEffect && ( relicEffect.CanApplyInPreviewMode || !saveManager.PreviewMode ) )
				{
					if ( relicEffect.AreConditionsTrue( cardStatistics ) && relicEffect.TestPostHeroGroupSpawnEffect( relicEffectParams ) )
					{
						yield return CoreUtil.WaitForSecondsOrBreak( ActiveTiming.RelicEffectPreFire );
						yield return relicEffect.ApplyPostHeroGroupSpawnEffect( relicEffectParams );
						
						yield return CoreUtil.WaitForSecondsOrBreak( ActiveTiming.RelicEffectPostFire );
						
						NotifyRelicTriggered( relic, effect );
					}
				}
			}
		}
	}

	/// <summary>
	/// Calls the pre-discard test on every matching effect, with no condition or preview checks,
	/// and ignores the return value. Any work happens inside the effect.
	/// </summary>
	public void InstantApplyOnDiscardRandomRelicEffects( CardManager.DiscardCardParams discardCardParams )
	{
		var cardDiscardedRelicEffectParams = new CardDiscardedRelicEffectParams( relicEffectParams )
		                                      {
		                                      	discardCardParams = discardCardParams
		                                      };
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IOnDiscardRandomRelicEffect relicEffect )
				{
					relicEffect.TestOnPlayCardPreDiscard( cardDiscardedRelicEffectParams );
				}
			}
		}
	}

	public IEnumerator ApplyOnDiscardRelicEffects( CardManager.DiscardCardParams discardCardParams )
	{
		var relicEffectParams = new CardDiscardedRelicEffectParams( this.relicEffectParams )
		                        {
			                        discardCardParams = discardCardParams
		                        };
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IOnDiscardRelicEffect relicEffect )
				{
					if ( relicEffect.CanApplyInPreviewMode || !saveManager.PreviewMode )
					{
						// Effects marked IOnDiscardNoConditionsRelicEffect bypass
						// AreConditionsTrue but still need the preview gate and
						// TestOnCardDiscarded.
						if ( effect is IOnDiscardNoConditionsRelicEffect || relicEffect.AreConditionsTrue( cardStatistics ) )
						{
							if ( relicEffect.TestOnCardDiscarded( relicEffectParams ) )
							{
								// Effects run one after another with no timing delays.
								yield return relicEffect.OnCardDiscarded( relicEffectParams );
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Synchronous post-discard pass with no waits and no trigger notifications.
	/// </summary>
	public void ApplyOnPostDiscardRelicEffects( CardState cardState )
	{
		var relicEffectParams = new CardPostDiscardRelicEffectParams( this.relicEffectParams )
		                                      {
			                                      cardState = cardState
		                                      };
		
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IOnPostDiscardRelicEffect relicEffect )
				{
					if ( relicEffect.CanApplyInPreviewMode || !saveManager.PreviewMode )
					{
						if ( relicEffect.AreConditionsTrue( cardStatistics ) && relicEffect.TestOnCardDiscarded( relicEffectParams ) )
						{
							relicEffect.OnCardDiscarded( relicEffectParams );
						}
					}
				}
			}
		}
		
	}
	
	public IEnumerator ApplyOnPurgeRelicEffects( CardState purgedCardState )
	{
		var relicEffectParams = new CardPurgedRelicEffectParams( this.relicEffectParams )
		                                      {
			                                      purgedCardState = purgedCardState
		                                      };
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IOnPurgeRelicEffect relicEffect )
				{
					if ( relicEffect.CanApplyInPreviewMode || !saveManager.PreviewMode )
					{
						if ( relicEffect.AreConditionsTrue( cardStatistics ) )
						{
							// Every effect shares one params object, so the flag is cleared before
							// each one. Without this, an earlier effect's true would report the
							// next relic as triggered too.
							relicEffectParams.outRelicTriggered = false;
							yield return relicEffect.OnCardPurged( relicEffectParams );
							
							if ( relicEffectParams.outRelicTriggered )
							{
								NotifyRelicTriggered( relic, relicEffect );
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Does nothing unless both arguments are non-null. For a valid pair OnTrigger always runs. The
	/// RelicTriggered signal, and with it every IRelicNotifications listener, is skipped when the
	/// effect's source relic data is CovenantData.
	/// </summary>
	public void NotifyRelicTriggered( RelicState triggeredRelic, IRelicEffect triggeredEffect )
	{
		if ( triggeredRelic != null && triggeredEffect != null )
		{
			Log.Verbose( LogGroups.Gameplay, "Relic " + triggeredRelic.GetAssetName() + " triggered" );
			triggeredEffect.OnTrigger( cardStatistics );
			if ( !( triggeredEffect is RelicEffectBase obj && obj.SourceRelicData is CovenantData ) )
			{
				RelicTriggered.Dispatch( triggeredRelic, triggeredEffect );
			}
		}
	}

	/// <summary>
	/// Rebuilds each card in turn through the single-card overload.
	/// </summary>
	public void ApplyCardStateModifiers( List<CardState> cards )
	{
		foreach ( var cardState in cards )
		{
			ApplyCardStateModifiers( cardState );
		}
	}

	void ApplyCardStateModifiers( RelicState relicState, List<CardState> cards )
	{
		if ( relicState == null )
		{
			return;
		}

		foreach ( var cardState in cards )
		{
			ApplyCardStateModifiers( cardState );
		}
	}

	public void ApplyCardStateModifiers( CardState cardState )
	{
		if ( cardState == null )
		{
			return; // this is ok.. probably. we have some card playing weirdness in a React which happens during Save startup process
		}

		// Temporary modifiers are reset first, then each current relic applies its own in relic
		// order.
		cardState.ResetTemporaryCardModifiers( saveManager );

		foreach ( var relicState in CurrentRelics )
		{
			relicState.ApplyCardStateModifiers( cardState, cardStatistics, this, saveManager, cardManager );
		}
	}

	/// <summary>
	/// Uses two params objects. Plain acquire effects get the shared params, and rule-modifying
	/// ones get params carrying the save manager's relic-modified rules. An effect that implements
	/// both interfaces runs both hooks. The acquired flag is set even when no effect ran, and
	/// OnRelicAdded checks that flag.
	/// </summary>
	public void ApplyRelicAcquiredRelicEffect( RelicState relicState )
	{
		var relicAcquiredParams = new RuleModifyingRelicAcquiredRelicEffectParams( relicEffectParams ){relicModifiedRules = saveManager.GetRelicModifiedRules()};
		foreach ( var effect in relicState.GetEffects() )
		{
			if ( effect is IRelicAcquireRelicEffect relicEffect )
			{
				// A failed condition here skips the rest of the loop body, so the rule-modifying
				// hook below is skipped for that effect as well.
				if ( !relicEffect.AreConditionsTrue( cardStatistics ) )
				{
					continue;
				}
				relicEffect.OnRelicAcquired( relicEffectParams );
			}
			if ( effect is IRuleModifyingRelicAcquiredRelicEffect ruleModifyingEffect && ruleModifyingEffect.AreConditionsTrue(cardStatistics))
			{
				ruleModifyingEffect.OnRelicAcquired(relicAcquiredParams);
			}
		}
		relicState.SetAcquireTriggered( true );
	}

	/// <summary>
	/// Each passing effect waits the post-fire delay before its OnCardPlayed coroutine, not after
	/// it, and there is no pre-fire wait.
	/// </summary>
	public IEnumerator ApplyCardPlayedRelicEffects( CardState cardState, int roomIndex, List<CharacterState> targets )
	{
		// Rooms are indexed from 0, so a negative index fails this assertion.
		Log.Assert( roomIndex >= 0, LogGroups.Gameplay, string.Format( "Cannot run effect in non-existent room: {0}", roomIndex ) );
		var relicEffectParams = new CardPlayedRelicEffectParams( this.relicEffectParams )
		                                      {
			                                      cardState = cardState,
			                                      roomIndex = roomIndex,
			                                      cardStatistics = cardStatistics,
			                                      targets = targets
		                                      };

		// we need to run with potential asynchronous things
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is ICardPlayedRelicEffect relicEffect && ( relicEffect.CanApplyInPreviewMode || !saveManager.PreviewMode ) )
				{
					if ( relicEffect.AreConditionsTrue( cardStatistics ) && relicEffect.TestCardPlayed( relicEffectParams ) )
					{
						yield return CoreUtil.WaitForSecondsOrBreak( ActiveTiming.RelicEffectPostFire );
						yield return relicEffect.OnCardPlayed( relicEffectParams );
					}
				}
			}
		}
	}

	/// <summary>
	/// Skipped entirely in preview mode, whatever CanApplyInPreviewMode says, and run without
	/// condition checks. The triggering cards are copied out of discardCardParams.
	/// </summary>
	public void HandleDiscardModifierRelicEffects( CardState playedCard, CardManager.DiscardCardParams discardCardParams )
	{
		var cardDiscardedRelicEffectParams = new DiscardModifierRelicEffectParams( relicEffectParams )
		                                     {
			                                     playedCard = playedCard,
			                                     triggeredByCard = discardCardParams.triggeredByCard,
			                                     triggeredCard = discardCardParams.triggeredCard
		                                     };
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IDiscardModifierRelicEffect relicEffect && !saveManager.PreviewMode )
				{
					relicEffect.HandleSpecialDiscard( cardDiscardedRelicEffectParams );
				}
			}
		}
	}

	/// <summary>
	/// stacksAdded is threaded through the effects: the params start with the caller's value, and
	/// the ref argument is updated after each applied effect. Example: starting from 2, an effect
	/// that leaves 4 in the params hands 4 to the next one. The caller ends with whatever the last
	/// applied effect leaves.
	/// </summary>
	public void OnStatusEffectAddedApplyMultiplier( CharacterState characterState, string statusId, ref int stacksAdded, List<IOnStatusEffectAddedRelicEffect> relicEffects, System.Type fromEffectType )
	{
		var relicEffectParams = new OnStatusEffectAddedRelicEffectParams( this.relicEffectParams )
		{
			characterState = characterState,
			statusId = statusId,
			stacksAdded = stacksAdded,
			relicEffects = relicEffects ?? new List<IOnStatusEffectAddedRelicEffect>(),
			fromEffectType = fromEffectType
		};
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IOnStatusEffectAddedRelicEffect relicEffect && relicEffect.AreConditionsTrue( cardStatistics ) )
				{
					if ( !saveManager.PreviewMode || effect.CanApplyInPreviewMode )
					{
						relicEffect.OnStatusEffectAddedApplyMultiplier( relicEffectParams );
						stacksAdded = relicEffectParams.stacksAdded;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Same flow as the multiplier pass but calls each effect's adder hook.
	/// </summary>
	public void OnStatusEffectAddedApplyAdder( CharacterState characterState, string statusId, ref int stacksAdded, List<IOnStatusEffectAddedRelicEffect> relicEffects, System.Type fromEffectType )
	{
		var relicEffectParams = new OnStatusEffectAddedRelicEffectParams( this.relicEffectParams )
		{
			characterState = characterState,
			statusId = statusId,
			stacksAdded = stacksAdded,
			relicEffects = relicEffects ?? new List<IOnStatusEffectAddedRelicEffect>(),
			fromEffectType = fromEffectType
		};
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IOnStatusEffectAddedRelicEffect relicEffect && relicEffect.AreConditionsTrue( cardStatistics ) )
				{
					if ( !saveManager.PreviewMode || effect.CanApplyInPreviewMode )
					{
						relicEffect.OnStatusEffectAddedApplyAdder( relicEffectParams );
						stacksAdded = relicEffectParams.stacksAdded;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Reuses the status-added params type and threads stacksAdded the same way. relicEffects is
	/// left unset here.
	/// </summary>
	public void ApplyStatusEffectRemoved( CharacterState characterState, string statusId, ref int stacksAdded, System.Type fromEffectType )
	{
		var relicEffectParams = new OnStatusEffectAddedRelicEffectParams( this.relicEffectParams )
		{
			characterState = characterState,
			statusId = statusId,
			stacksAdded = stacksAdded,
			fromEffectType = fromEffectType
		};
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IOnStatusEffectAddedRelicEffect relicEffect && relicEffect.AreConditionsTrue( cardStatistics ) )
				{
					if ( !saveManager.PreviewMode || effect.CanApplyInPreviewMode )
					{
						relicEffect.OnStatusEffectRemoved( relicEffectParams );
						stacksAdded = relicEffectParams.stacksAdded;
					}
				}
			}
		}
	}

	/// <summary>
	/// Works on a copy, so the caller's stack data keeps its count. Multipliers apply first, then
	/// adders, unless adders are turned off or the source is a transfer-all or multiply card
	/// effect. These read-only calculations skip the condition and preview checks that the Apply
	/// methods use.
	/// </summary>
	public int GetStatusEffectStacksModifiedByRelics( StatusEffectStackData statusEffectStackData, CharacterState onCharacter = null, System.Type fromEffectType = null, bool includeAdders = true)
	{
		StatusEffectStackData statusEffectStackDataCopy = statusEffectStackData.Copy();
		statusEffectStackDataCopy.count = GetStatusEffectStacksModifiedByRelicsMultiplier( statusEffectStackDataCopy, onCharacter );

		if ( includeAdders && fromEffectType != typeof(CardEffectTransferAllStatusEffects) && fromEffectType != typeof(CardEffectMultiplyStatusEffect) )
		{
			statusEffectStackDataCopy.count = GetStatusEffectStacksModifiedByRelicsAdder( statusEffectStackDataCopy, onCharacter );
		}
		
		return statusEffectStackDataCopy.count;
	}
	
	/// <summary>
	/// Each effect's multiplier sees the count left by the previous one, in CurrentRelics order.
	/// </summary>
	public int GetStatusEffectStacksModifiedByRelicsMultiplier( StatusEffectStackData statusEffectStackData, CharacterState onCharacter )
	{
		StatusEffectStackData statusEffectStackDataCopy = statusEffectStackData.Copy();
		
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IOnStatusEffectAddedRelicEffect relicEffect )
				{
					statusEffectStackDataCopy.count = relicEffect.GetModifiedStatusEffectStacksFromMultiplier( statusEffectStackDataCopy, onCharacter );
				}
			}
		}
		
		return statusEffectStackDataCopy.count;
	}
	
	/// <summary>
	/// Each adder's amount is passed through all multipliers before it is added. Example:
	/// multipliers turn 4 into 8, and an adder grants 1 that the multipliers turn into 2. Called
	/// from GetStatusEffectStacksModifiedByRelics, the final count is 10.
	/// </summary>
	public int GetStatusEffectStacksModifiedByRelicsAdder( StatusEffectStackData statusEffectStackData, CharacterState onCharacter )
	{
		StatusEffectStackData statsuEffectStackDataCopy = statusEffectStackData.Copy();
		
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IOnStatusEffectAddedRelicEffect relicEffect )
				{
					// The adder is asked with the running count, which already includes the
					// contributions of earlier adders.
					int statusEffectStacksToAdd = relicEffect.GetStatusEffectStacksToAdd( statsuEffectStackDataCopy, onCharacter );
					StatusEffectStackData baseCountOfRelicAdderCopy = statsuEffectStackDataCopy.Copy();
					baseCountOfRelicAdderCopy.count = statusEffectStacksToAdd;
					int statusEffectStacksModifiedByRelics = GetStatusEffectStacksModifiedByRelicsMultiplier( baseCountOfRelicAdderCopy, onCharacter );
					statsuEffectStackDataCopy.count += statusEffectStacksModifiedByRelics;
				}
			}
		}
		
		return statsuEffectStackDataCopy.count;
	}

	/// <summary>
	/// Sums every passing effect's modifier, then clamps at zero: 1 spawn with a -2 modifier gives
	/// 0. Outside preview every passing effect is reported as triggered, even one that adds 0.
	/// </summary>
	public int GetUnitSpawnCountModifiedByRelics( CharacterData spawningUnitData, int unitSpawnCount, Team.Type spawningOnTeam )
	{
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IUnitSpawnCountModifierRelicEffect relicEffect && relicEffect.AreConditionsTrue( cardStatistics ) )
				{
					unitSpawnCount += relicEffect.GetUnitSpawnCountModifier( spawningUnitData, spawningOnTeam );
					if ( !saveManager.PreviewMode )
					{
						NotifyRelicTriggered( relic, effect );
					}
				}
			}
		}
		return Mathf.Max( 0, unitSpawnCount );
	}

	/// <summary>
	/// Sum over matching effects, with the preview gate but no condition check.
	/// </summary>
	public int GetAdditionalAttackFromRelics( CharacterState character )
	{
		int additionalAttack = 0;

		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IAddAttackRelicEffect relicEffect  && ( effect.CanApplyInPreviewMode || !saveManager.PreviewMode ) )
				{
					additionalAttack += relicEffect.GetAdditionalAttack( character );
				}
			}
		}

		return additionalAttack;
	}

	// Triggers from character actions only right now (rest, idle, etc)
	public bool GetShouldRemove(bool removeAtContext, string statusId, CharacterState characterState, out RelicState suppressingRelic)
	{
		// Always assigned. It stays null unless a relic blocks removal.
		suppressingRelic = null;
		if ( !removeAtContext )
		{
			return false;
		}

		var shouldRemoveRelicEffectParams = new GetShouldRemoveRelicEffectParams( relicEffectParams )
		                                    {
			                                    characterState = characterState,
			                                    statusId = statusId,
		                                    };

		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IShouldRemoveStatusEffectRelicEffect shouldRemoveStatusEffect )
				{
					if ( !saveManager.PreviewMode || effect.CanApplyInPreviewMode )
					{
						// The first effect that answers false wins: its relic is returned and
						// later relics are not asked. With no such answer, removal goes ahead.
						if ( !shouldRemoveStatusEffect.GetShouldRemove( shouldRemoveRelicEffectParams ) ) 
						{
							suppressingRelic = relic;
							return false;
						}
					}
				}
			}
		}

		return true;
	}
	
	
	/// <summary>
	/// Synchronous. Effects receive the card and trait with no delays or trigger notifications.
	/// </summary>
	public void ApplyOnCardTraitAddedRelicEffects(CardState cardState, CardTraitData cardTraitData )
	{
		var cardTraitParams = new OnCardTraitAddedRelicEffectParams( relicEffectParams )
		                      {
			                      cardState = cardState,
			                      cardTraitData = cardTraitData
			                  };
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IOnCardTraitAddedRelicEffect relicEffect && relicEffect.AreConditionsTrue( cardStatistics ) )
				{
					if ( !saveManager.PreviewMode || effect.CanApplyInPreviewMode )
					{
						relicEffect.OnCardTraitAdded( cardTraitParams );
					}
				}
			}
		}
	}

	public void ApplyCardDrawnRelicEffects(CardState cardState)
	{
		var cardDrawnRelicEffectParams = new CardDrawnRelicEffectParams( relicEffectParams )
		                                 {
			                                 cardState = cardState,
			                                 cardStatistics = cardStatistics
		                                 };
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is ICardDrawnRelicEffect relicEffect && relicEffect.AreConditionsTrue( cardStatistics ) )
				{
					// Only effects whose OnCardDrawn returns true are reported as triggered.
					if ( relicEffect.OnCardDrawn( cardDrawnRelicEffectParams ) )
					{
						NotifyRelicTriggered(relic, effect);
					}
				}
			}
		}
		
		// also run added to hand effects here, since it's always done at the same time
		ApplyCardAddedToHandRelicEffects( cardState );
	}

	/// <summary>
	/// Same rule as draws: an effect is reported only when OnCardAdded returns true. No preview
	/// gate applies.
	/// </summary>
	public void ApplyCardAddedToHandRelicEffects(CardState cardState)
	{
		var cardAddedToHandRelicEffectParams = new CardAddedToHandRelicEffectParams(relicEffectParams)
												{
													cardState = cardState
												};
		foreach(var relic in CurrentRelics)
		{
			foreach(var effect in relic.GetEffects())
			{
				if(effect is IOnCardAddedToHandRelicEffect relicEffect && relicEffect.AreConditionsTrue(cardStatistics))
				{
					if(relicEffect.OnCardAdded(cardAddedToHandRelicEffectParams))
					{
						NotifyRelicTriggered(relic, effect);
					}
				}
			}
		}
	}

	/// <summary>
	/// Collects every tower-damage-taken effect first so they can be ordered. Damage is then
	/// threaded through each passing effect's ApplyModifiedDamage, using the caller's params rather
	/// than the shared field.
	/// </summary>
	public int ApplyTowerDamageTakenModifiedRelicEffects(int towerDamage, RelicEffectParams relicEffectParams)
	{
		toProcessTowerDamageRelicEffects.Clear();

		foreach(var relic in CurrentRelics)
		{
			foreach(var effect in relic.GetEffects())
			{
				if(effect is ITowerDamageTakenModifiedRelicEffect towerDamageEffect)
				{
					toProcessTowerDamageRelicEffects.Add(towerDamageEffect);
				}
			}
		}

		if(toProcessTowerDamageRelicEffects.Count > 0)
		{
			// ensure crystal effects are processed before currency effects
			toProcessTowerDamageRelicEffects.Sort((a, b) =>
			{
				// Crystal effects map to 0 and all others to 1. List.Sort is not stable, so order
				// within each group does not necessarily follow relic order.
				var val_a = a.Currency == MerchantData.Currency.Crystals ? 0 : 1;
				var val_b = b.Currency == MerchantData.Currency.Crystals ? 0 : 1;
				return val_a.CompareTo(val_b);
			});

			foreach(var effect in toProcessTowerDamageRelicEffects)
			{
				// Preview and condition checks run after sorting. Effects that fail them take part
				// in the sort but leave the damage unchanged.
				if((effect.CanApplyInPreviewMode || !saveManager.PreviewMode) && effect.AreConditionsTrue(cardStatistics))
				{
					towerDamage = effect.ApplyModifiedDamage(towerDamage, relicEffectParams);
				}
			}
			toProcessTowerDamageRelicEffects.Clear();
		}

		return towerDamage;
	}

	/// <summary>
	/// Threads damage through every passing effect using the shared params, and hands triggerRelics
	/// on to each effect. No preview gate applies.
	/// </summary>
	public int ApplyTowerDamageDealtModifiedRelicEffects(int damage, bool triggerRelics, CharacterState targetCharacter)
	{
		foreach(var relic in CurrentRelics)
		{
			foreach(var effect in relic.GetEffects())
			{
				if(effect is ITowerDamageDealtModifiedRelicEffect towerDamageEffect && towerDamageEffect.AreConditionsTrue(cardStatistics))
				{
					damage = towerDamageEffect.ApplyModifiedDamageDealt(damage, relicEffectParams, triggerRelics, targetCharacter);
				}
			}
		}

		return damage;
	}
	
	/// <summary>
	/// Synchronous, with the preview gate but no condition check.
	/// </summary>
	public void ApplyOnBossDefeatedRelicEffects( CharacterState character )
	{
		var characterRelicEffectParams = new CharacterRelicEffectParams( relicEffectParams );
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IOnBossDefeatedRelicEffect relicEffect )
				{
					if ( effect.CanApplyInPreviewMode || !saveManager.PreviewMode )
					{
						relicEffect.OnBossDefeated( characterRelicEffectParams );
					}
				}
			}
		}
	}

	public IEnumerator ApplyEndOfTurnPreDiscardRelicEffects()
	{
		// A fresh object replaces the cached one on each call, so GetShouldDiscardHand reflects
		// only this run's effects.
		cachedEndTurnPreHandDiscardRelicEffectParams = new EndTurnPreHandDiscardRelicEffectParams(relicEffectParams);
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IEndTurnPreHandDiscardRelicEffect relicEffect && ( relicEffect.CanApplyInPreviewMode || !saveManager.PreviewMode ) )
				{
					if ( relicEffect.AreConditionsTrue( cardStatistics ) && relicEffect.TestEffect( cachedEndTurnPreHandDiscardRelicEffectParams ) )
					{
						yield return CoreUtil.WaitForSecondsOrBreak( ActiveTiming.RelicEffectPreFire );
						yield return relicEffect.ApplyEffect( cachedEndTurnPreHandDiscardRelicEffectParams );
						yield return CoreUtil.WaitForSecondsOrBreak( ActiveTiming.RelicEffectPostFire );
					}
				}
			}
		}
	}

	/// <summary>
	/// The room being ended travels in the params. Each firing effect sits between a pre-fire and a
	/// post-fire wait.
	/// </summary>
	public IEnumerator ApplyEndOfTurnRelicEffects( RoomState roomState )
	{
		var relicEffectParams = new EndOfTurnRelicEffectParams( this.relicEffectParams )
		                        {
			                        roomState = roomState
		                        };
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IEndOfTurnRelicEffect relicEffect && ( relicEffect.CanApplyInPreviewMode || !saveManager.PreviewMode ) )
				{
					if ( relicEffect.AreConditionsTrue( cardStatistics ) && relicEffect.TestEffect( relicEffectParams ) )
					{
						yield return CoreUtil.WaitForSecondsOrBreak( ActiveTiming.RelicEffectPreFire );
						yield return relicEffect.ApplyEffect( relicEffectParams );
						yield return CoreUtil.WaitForSecondsOrBreak( ActiveTiming.RelicEffectPostFire );
					}
				}
			}
		}
	}

	public IEnumerator ApplyEndOfCombatRelicEffects()
	{
		// Reuses the end-of-turn params type with no room set.
		var relicEffectParams = new EndOfTurnRelicEffectParams( this.relicEffectParams );
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IEndOfCombatRelicEffect relicEffect && ( relicEffect.CanApplyInPreviewMode || !saveManager.PreviewMode ) )
				{
					if ( relicEffect.AreConditionsTrue( cardStatistics ) && relicEffect.TestEffect( relicEffectParams ) )
					{
						yield return CoreUtil.WaitForSecondsOrBreak( ActiveTiming.RelicEffectPreFire );
						yield return relicEffect.ApplyEffect( relicEffectParams );
						yield return CoreUtil.WaitForSecondsOrBreak( ActiveTiming.RelicEffectPostFire );
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs effects synchronously, then dispatches RelicAdded with a null relic. OnRelicAdded then
	/// only forwards the collected relic list to listeners.
	/// </summary>
	public void ApplyEndOfBattleRelicEffects()
	{
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IEndOfBattleRelicEffect relicEffect && ( relicEffect.CanApplyInPreviewMode || !saveManager.PreviewMode ) )
				{
					if ( relicEffect.AreConditionsTrue( cardStatistics ) )
					{
						relicEffect.ApplyEffect( relicEffectParams );
					}
				}
			}
		}

		RelicAdded.Dispatch( saveManager.GetCollectedRelics(), null, Team.Type.Monsters );
	}

	/// <summary>
	/// No waits between effects and no TestEffect call: only conditions and the preview gate
	/// decide.
	/// </summary>
	public IEnumerator ApplyOnMonsterCardReturnedRelicEffects(CardState card, CardPile cardPile, CharacterState characterState)
	{
		var relicEffectParams = new OnMonsterCardReturnedRelicEffectParams( this.relicEffectParams )
								{
									card = card,
									cardPile = cardPile,
									character = characterState
								};
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IOnMonsterCardReturnedRelicEffect relicEffect && ( relicEffect.CanApplyInPreviewMode || !saveManager.PreviewMode ) )
				{
					if ( relicEffect.AreConditionsTrue( cardStatistics ) )
					{
						yield return relicEffect.OnMonsterCardReturned( relicEffectParams );
					}
				}
			}
		}
	}

	public void ApplyStartingUpgradeToDraftCard( CardState cardState )
	{
		// The card-drawn params type carries the draft card into each upgrade effect.
		var cardDrawnRelicEffectParams = new CardDrawnRelicEffectParams( relicEffectParams )
		                                 {
			                                 cardState = cardState,
			                                 cardStatistics = cardStatistics
		                                 };
		
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is IAddStartingUpgradeToCardDrafts relicEffect && ( relicEffect.CanApplyInPreviewMode || !saveManager.PreviewMode ) )
				{
					if ( relicEffect.AreConditionsTrue( cardStatistics ) )
					{
						relicEffect.UpgradeCard( cardDrawnRelicEffectParams );
					}
				}
			}
		}
	}

	/// <summary>
	/// The room index travels in the params. Each firing effect sits between a pre-fire and a
	/// post-fire wait.
	/// </summary>
	public IEnumerator ApplyCorruptionAddedRelicEffects(int roomIndex)
	{
		var corruptionRelicEffectParams = new CorruptionRelicEffectParams(relicEffectParams)
											{
												roomIndex = roomIndex
											};
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is ICorruptionRelicEffect relicEffect && ( relicEffect.CanApplyInPreviewMode || !saveManager.PreviewMode ) )
				{
					if ( relicEffect.AreConditionsTrue( cardStatistics ) )
					{
						yield return CoreUtil.WaitForSecondsOrBreak( ActiveTiming.RelicEffectPreFire );
						yield return relicEffect.ApplyCorruptionAddedEffect( corruptionRelicEffectParams );
						yield return CoreUtil.WaitForSecondsOrBreak( ActiveTiming.RelicEffectPostFire );
					}
				}
			}
		}
	}
	
	public bool GetShouldDiscardHand()
	{
		return cachedEndTurnPreHandDiscardRelicEffectParams.outDiscardHand;
	}

	/// <summary>
	/// Passes the ended duration to every effect of every relic, with no type or condition filter,
	/// so each effect can update its own conditions.
	/// </summary>
	private void OnStatDurationSignal( CardStatistics.EntryDuration duration )
	{
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				effect.UpdateConditionsOnDurationEnd( duration );
			}
		}
	}

	/// <summary>
	/// Sum of per-stack magnitude modifiers for the status and team; 0 when no effect matches.
	/// </summary>
	public int GetModifiedStatusMagnitudePerStack( string statusId, Team.Type characterTeam)
	{
		int totalCombinedMagnitudePerStackModifier = 0;
		foreach(var relic in CurrentRelics)
		{
			foreach( var effect in relic.GetEffects())
			{
				if(effect is RelicEffectModifyStatusMagnitude relicEffect && relicEffect.AreConditionsTrue(cardStatistics))
				{
					totalCombinedMagnitudePerStackModifier += relicEffect.GetModifiedMagnitudePerStack(statusId, characterTeam);
				}
			}
		}

		return totalCombinedMagnitudePerStackModifier;
	}

	/// <summary>
	/// Returns on the first passing effect after reporting it, so at most one relic is reported per
	/// call. No preview gate applies.
	/// </summary>
	public bool ShouldConserveEnergyStartOfTurn()
	{
		foreach(var relic in CurrentRelics)
		{
			foreach(var effect in relic.GetEffects())
			{
				if(effect is RelicEffectConserveEnergyStartOfTurn relicEffect && relicEffect.AreConditionsTrue(cardStatistics))
				{
					NotifyRelicTriggered(relic, relicEffect);
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Same as the start-of-turn check, but matches any IConserveEnergyEndOfTurnRelicEffect.
	/// </summary>
	public bool ShouldConserveEnergyEndOfTurn()
	{
		foreach(var relic in CurrentRelics)
		{
			foreach(var effect in relic.GetEffects())
			{
				if(effect is IConserveEnergyEndOfTurnRelicEffect relicEffect && relicEffect.AreConditionsTrue(cardStatistics))
				{
					NotifyRelicTriggered(relic, effect);
					return true;
				}
			}
		}

		return false;
	}

	public int GetEnergyPerTurnModification()
	{
		int energyFromRelics = 0;
		// Not seeded from the shared params: only relicManager and saveManager are set on this
		// object.
		var relicEffectParams = new RelicEffectParams()
		{
			relicManager = this,
			saveManager = saveManager
		};
		foreach(var relic in CurrentRelics)
		{
			foreach(var effect in relic.GetEffects())
			{
				if(effect is IModifyEnergyPerTurnRelicEffect relicEffects)
				{
					if ( relicEffects.CanApplyInPreviewMode || !saveManager.PreviewMode )
					{
						if (relicEffects.AreConditionsTrue(cardStatistics))
						{
							energyFromRelics += relicEffects.GetEnergyModification(relicEffectParams);
						}
					}
				}
			}
		}

		return energyFromRelics;
	}
	
	/// <summary>
	/// Sums the counts of entries matching statusId across add-on-spawn effects whose ImpactsPyre
	/// is true, with no condition or preview checks. Example: two such effects each listing 3
	/// stacks of the status give 6.
	/// </summary>
	public int GetPyreStatusEffectCount( string statusId )
	{
		int count = 0;

		var addStatusOnSpawnEffects = GetRelicEffects<RelicEffectAddStatusEffectOnSpawn>();
		foreach ( var addStatusOnSpawnEffect in addStatusOnSpawnEffects )
		{
			if ( addStatusOnSpawnEffect.ImpactsPyre() )
			{
				foreach ( var statusEffectToAdd in addStatusOnSpawnEffect.GetStatusEffects() )
				{
					if ( statusEffectToAdd.statusId == statusId )
					{
						count += statusEffectToAdd.count;
					}
				}
			}
		}
		
		return count;
	}
	
	public bool GetMapPathSelectionAllowed()
	{
		// Path selection stays with the player only when no autoselect effect exists.
		return GetRelicEffect<IAutoselectTrainPathRelicEffect>() == null;
	}
	
	/// <summary>
	/// Returns NoBranch when there is no autoselect effect or there are fewer than two branches.
	/// Otherwise the first autoselect effect picks the branch.
	/// </summary>
	public MapScreen.BranchSelection GetAutoselectTrainPathSelection(int numBranches)
	{
		IAutoselectTrainPathRelicEffect autoselectEffect = GetRelicEffect<IAutoselectTrainPathRelicEffect>();
		return autoselectEffect != null && numBranches > 1 ? autoselectEffect.GetRandomPathSelection( numBranches ) : MapScreen.BranchSelection.NoBranch;
	}
	
	public int GetTriggerFireCountModifier( CharacterTriggerData.Trigger trigger )
	{
		// 0 when no registered relic touched the trigger.
		return triggerFireCountModifiers.TryGetValue( trigger, out var fireCountModifier ) ? fireCountModifier : 0;
	}

	public int GetPlayCountForExhaustModifier()
	{
		return playCountForExhaustModifier;
	}
	
	public int GetCardPlayedCostStatModifier()
	{
		int powerStatsCostModifier = 0;
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is RelicEffectModifyCardPlayedCostStat relicEffect && relicEffect.AreConditionsTrue( cardStatistics ) )
				{
					powerStatsCostModifier += relicEffect.GetModifier();
				}
			}
		}
		return powerStatsCostModifier;
	}
	
	/// <summary>
	/// First match in CurrentRelics order, hero blessings before saved relics; null when none
	/// match. No condition check.
	/// </summary>
	public T GetRelicEffect<T>() where T : class, IRelicEffect
	{
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is T typedEffect )
				{
					return typedEffect;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// All matches in relic order, with no condition or preview checks; empty when none match.
	/// </summary>
	public List<T> GetRelicEffects<T>() where T : IRelicEffect
	{
		var effectList = new List<T>();
		foreach ( var relic in CurrentRelics )
		{
			foreach ( var effect in relic.GetEffects() )
			{
				if ( effect is T typedEffect )
				{
					effectList.Add( typedEffect );
				}
			}
		}
		return effectList;
	}
	
	/// <summary>
	/// This default pass skips covenant relics; only the onlyCovenants overload handles them.
	/// </summary>
	public IEnumerator CharacterAdded( CharacterState character, CardState fromCard )
	{
		yield return CharacterAdded(character, fromCard, false);
	}

	/// <summary>
	/// Works at relic level: each relic kept by the filter runs its own OnCharacterAdded coroutine
	/// in turn, with all managers passed along.
	/// </summary>
	public IEnumerator CharacterAdded(CharacterState character, CardState fromCard, bool onlyCovenants)
	{
		foreach ( var relics in CurrentRelics )
		{
			if ( onlyCovenants )
			{
				if ( !( relics is CovenantState ) )
				{
					continue;
				}
			}
			else
			{
				if ( relics is CovenantState )
				{
					continue;
				}
			}
			yield return relics.OnCharacterAdded( character, fromCard, this, saveManager, cardStatistics, playerManager, roomManager, combatManager, cardManager );
		}
	}
	
	/// <summary>
	/// Adds up preview stat adjustments from covenant relics only, each asked on behalf of the
	/// Heroes team.
	/// </summary>
	public CharacterStatAdjustment GetEnemyStatAdjustmentsFromCovenants(CharacterData characterData)
	{
		CharacterStatAdjustment combinedStatAdjustments = new CharacterStatAdjustment();
		foreach ( var relic in CurrentRelics )
		{
			if ( relic is CovenantState )
			{
				combinedStatAdjustments.Add( relic.GetCharacterStatAdjustmentsForPreview( characterData, cardStatistics, Team.Type.Heroes, this ) );
			}
		}

		return combinedStatAdjustments;
	}

	/// <summary>
	/// Empty coroutine required by ICharacterNotifications.
	/// </summary>
	public IEnumerator CharacterRemoved(CharacterState character, SpawnPoint usedPoint)
	{
		yield break;
	}

	public IEnumerator NoMoreHeroes()
	{
		yield break;
	}
	
	/// <summary>
	/// Every relic is told, with no effect, condition or preview filter.
	/// </summary>
	public void CharacterStatusEffectApplied( CharacterState character, StatusEffectState statusEffect, bool spawnEffect )
	{
		foreach ( var relic in CurrentRelics )
		{
			relic.OnCharacterStatusEffectApplied( character, statusEffect, this, cardStatistics, saveManager, spawnEffect );
		}
	}
	
	/// <summary>
	/// Called once per arriving provider. Each MapProvider returns true when the provider fills
	/// that slot, and the matching branch copies the manager into the shared params.
	/// </summary>
	public void NewProviderAvailable( IProvider newProvider )
	{
		if ( DepInjector.MapProvider( newProvider, ref saveManager ) )
		{
			relicEffectParams.saveManager = saveManager;
			saveManager.saveGameResetSignal.AddListener( ResetRelicCounters );

			// Relics already in the save are registered here, so their counters use the
			// cardStatistics mapped at this moment.
			var relicStatesToRegister = saveManager.GetAllRelics();
			for ( int index = 0; index < relicStatesToRegister.Count; index++ )
			{
				var relicState = relicStatesToRegister[index];
				RegisterRelic( relicState );
			}
		}

		DepInjector.MapProvider<ScreenManager>( newProvider, ref screenManager );
		DepInjector.MapProvider( newProvider, ref screenManager );
		if ( DepInjector.MapProvider( newProvider, ref monsterManager ) )
		{
			relicEffectParams.monsterManager = monsterManager;
			// The hero and monster managers report character events back through
			// ICharacterNotifications; OnDestroy removes both registrations.
			monsterManager.AddCharactersNotification( this );
		}
		if ( DepInjector.MapProvider( newProvider, ref heroManager ) )
		{
			relicEffectParams.heroManager = heroManager;
			heroManager.AddCharactersNotification( this );
		}
		if ( DepInjector.MapProvider( newProvider, ref cardManager ) )
		{
			relicEffectParams.cardManager = cardManager;
		}
		if ( DepInjector.MapProvider( newProvider, ref roomManager ) )
		{
			relicEffectParams.roomManager = roomManager;
		}
		if ( DepInjector.MapProvider( newProvider, ref playerManager ) )
		{
			relicEffectParams.playerManager = playerManager;
		}
		if ( DepInjector.MapProvider( newProvider, ref combatManager ) )
		{
			relicEffectParams.combatManager = combatManager;
		}
		if ( DepInjector.MapProvider( newProvider, ref cardStatistics ) )
		{
			// OnStatDurationSignal lets every effect update its conditions when a tracked duration
			// ends. OnDestroy removes both listeners.
			cardStatistics.onIncrementedSignal.AddListener( OnStatIncremented );
			cardStatistics.onEndDurationSignal.AddListener( OnStatDurationSignal );
		}
		
		DepInjector.MapProvider<PopupNotificationManager>( newProvider, ref popupNotificationManager );
	}

	/// <summary>
	/// Required by IClient. Nothing is done when a provider finishes installing or is removed.
	/// </summary>
	public void NewProviderFullyInstalled( IProvider provider )
	{
	}

	public void ProviderRemoved( IProvider removeProvider )
	{
	}
}
