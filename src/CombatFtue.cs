/*
 * Runs one-time combat tutorial prompts and records each as seen in the save data. Most public
 * coroutines share one pattern: check the message flag and any preconditions, optionally wait a
 * tuned pause, work out a cutout target, wait for the dialog through the screen manager, then mark
 * the message complete. A message is marked only after its dialog is dismissed, so an early exit
 * or a stopped coroutine leaves it to show again on a later call. Dependencies arrive through the
 * injector after Initialize registers this client, so the coroutines need the managers mapped
 * before they run. A card-played listener lets playing a champion retire the end-turn warning.
 */
using LansaLix;
using System.Collections;
using UnityEngine;

public class CombatFtue : IClient
{
	private SaveManager saveManager;
	private ScreenManager screenManager;
	private CardManager cardManager;
	private StatusEffectManager statusEffectManager;

	#region Initialization

	public void Initialize()
	{
		// Registering lets the injector call NewProviderAvailable, which fills the manager fields
		// this class reads.
		DepInjector.AddClient(this);
	}

	public void OnDestroy()
	{
		DepInjector.RemoveClient(this);

		// The card manager may never have been mapped, and the listener exists only if it was.
		if (cardManager)
		{
			cardManager.cardPlayedSignal.RemoveListener(HandleCardPlayedSignal);
		}
	}
	#endregion

	#region Message Coroutines

	public IEnumerator TryPyreIntroCoroutine(RoomManager roomManager)
	{
		// The engine room is selected first so that the pyre heart is on screen before its world
		// position is projected.
		if (!saveManager.HasSeenOneTimeMessage(OneTimeMessage.PyreIntro))
		{
			RoomUI roomUI = roomManager.GetRoomUI();
			yield return roomUI.SetSelectedRoom(roomUI.engineRoomIndex);

			yield return CoreUtil.WaitForSecondsOrBreak(saveManager.GetBalanceData().GetFtueTimingData().pyreIntroPause);

			// The world-space notification point is converted to screen pixels because the cutout
			// takes a screen position.
			Vector3 pyrePos = roomManager.GetPyreRoom().GetPyreHeart().GetCharacterUI().GetNotificationPosition();
			Vector3 cutoutPos = roomUI.GameCamera.mainCamera.WorldToScreenPoint(pyrePos);
			yield return screenManager.WaitForDialog(new Dialog.Data
			{
				content = OneTimeMessageUtil.GetLocalizedText(OneTimeMessage.PyreIntro),
				anchor = Dialog.Anchor.Bottom,
				showOverlay = false,
			},
			new CutoutOverlay.Data
			{
				pos = cutoutPos,
				sizeFactor = new Vector2(0.35f, 0),
			});

			// This runs only after the dialog closes, so an interrupted prompt is not recorded as
			// seen.
			saveManager.MarkOneTimeMessageComplete(OneTimeMessage.PyreIntro);
		}
	}

	public IEnumerator TryEnemyMovementIntroCoroutine(HeroManager heroManager)
	{
		// The count check keeps the average below from dividing by zero.
		if (!saveManager.HasSeenOneTimeMessage(OneTimeMessage.EnemyMovementIntro) && heroManager.GetNumCharacters() > 0)
		{
			// The position is summed over all heroes and divided by their count; for example,
			// three heroes at x = 0, 3 and 6 give x = 3.
			Vector3 heroAveragedPos = heroManager.GetCharacter(0).GetWorldPosition();
			for (int i=1; i < heroManager.GetNumCharacters(); ++i)
			{
				heroAveragedPos += heroManager.GetCharacter(i).GetCharacterUI().GetProjectileStartPt(VfxAtLoc.Location.CharacterCenter);
			}
			heroAveragedPos /= heroManager.GetNumCharacters();

			Vector3 cutoutPos = heroManager.GameCamera.mainCamera.WorldToScreenPoint(heroAveragedPos);
			yield return screenManager.WaitForDialog(new Dialog.Data
			{
				content = OneTimeMessageUtil.GetLocalizedText(OneTimeMessage.EnemyMovementIntro),
				anchor = Dialog.Anchor.Bottom,
				showOverlay = false,
			},
			new CutoutOverlay.Data
			{
				pos = cutoutPos,
				sizeFactor = new Vector2(0.5f, 0),
			});

			saveManager.MarkOneTimeMessageComplete(OneTimeMessage.EnemyMovementIntro);
		}
	}

	public IEnumerator TryBigBossIntroCoroutine(CharacterState character, CameraControls gameCamera)
	{
		if (!saveManager.HasSeenOneTimeMessage(OneTimeMessage.BigBossIntro))
		{
			Camera camera = gameCamera.mainCamera;
			Vector3 top = character.GetCharacterUI().GetProjectileStartPt(VfxAtLoc.Location.CharacterCenter);
			Vector3 bottom = character.GetCharacterUI().GetProjectileStartPt(VfxAtLoc.Location.CharacterBottom);

			// This picks a point 15% of the way from center toward bottom; with center y = 2 and
			// bottom y = 0 it lands at y = 1.7.
			Vector3 worldPt = Vector3.Lerp(top, bottom, 0.15f);
			Vector3 cutoutPos = camera.WorldToScreenPoint(worldPt);

			yield return screenManager.WaitForDialog(new Dialog.Data
			{
				content = OneTimeMessageUtil.GetLocalizedText(OneTimeMessage.BigBossIntro),
				anchor = Dialog.Anchor.Left,
				showOverlay = false,
			},
			new CutoutOverlay.Data
			{
				pos = cutoutPos,
				sizeFactor = new Vector2(0.5f, 0),
			});

			saveManager.MarkOneTimeMessageComplete(OneTimeMessage.BigBossIntro);
		}
	}

	public IEnumerator TryRelentlessIntroCoroutine(HeroManager heroManager)
	{
		string statusId = "relentless";
		// The guard makes sure GetCharacterWithStatusEffect below has a character to return.
		if (!saveManager.HasSeenOneTimeMessage(OneTimeMessage.RelentlessIntro) && heroManager.HasCharacterWithStatusEffect(statusId))
		{
			yield return CoreUtil.WaitForSecondsOrBreak(saveManager.GetBalanceData().GetFtueTimingData().relentlessIntroPause);

			CharacterState character = heroManager.GetCharacterWithStatusEffect(statusId);
			Vector3 top = character.GetCharacterUI().GetProjectileStartPt(VfxAtLoc.Location.CharacterCenter);
			Vector3 bottom = character.GetCharacterUI().GetProjectileStartPt(VfxAtLoc.Location.CharacterSideBackBottom);

			// This point is 30% of the way from center toward the back-bottom point, so center y =
			// 2 and bottom y = 0 give y = 1.4.
			Vector3 worldPt = Vector3.Lerp(top, bottom, 0.3f);
			Vector3 cutoutPos = heroManager.GameCamera.mainCamera.WorldToScreenPoint(worldPt);

			// The status name with its sprite tag is put into the localized text through
			// string.Format below.
			string statusName = TooltipUI.FormatTitleWithIcon(StatusEffectManager.GetLocalizedName(statusId), statusEffectManager.GetTMPSpriteTag(statusId));
			yield return screenManager.WaitForDialog(new Dialog.Data
			{
				content = string.Format(OneTimeMessageUtil.GetLocalizedText(OneTimeMessage.RelentlessIntro), statusName),
				anchor = Dialog.Anchor.Bottom,
				showOverlay = false,
			},
			new CutoutOverlay.Data
			{
				pos = cutoutPos,
				sizeFactor = new Vector2(0.4f, 0),
			});

			saveManager.MarkOneTimeMessageComplete(OneTimeMessage.RelentlessIntro);
		}
	}

	public IEnumerator TryMonsterIntroCoroutine(HandUI handUI)
	{
		if (!saveManager.HasSeenOneTimeMessage(OneTimeMessage.FirstMonsterPlayed))
		{
			yield return CoreUtil.WaitForSecondsOrBreak(saveManager.GetBalanceData().GetFtueTimingData().monsterIntroPause);

			// Both locals are set inside callbacks that may run later, and the coroutine polls
			// them below.
			DialogScreen dialogScreen = null;
			bool dialogClosed = false;
			screenManager.ShowScreen(ScreenName.Dialog, (screen) =>
			{
				dialogScreen = screen as DialogScreen;
				dialogScreen.ShowDialog(new Dialog.Data
				{
					content = OneTimeMessageUtil.GetLocalizedText(OneTimeMessage.FirstMonsterPlayed),
					anchor = Dialog.Anchor.Top,
					showOverlay = false,
					callbackClose = () => { dialogClosed = true; }
				});
			});

			int championIndex = cardManager.GetChampionIndexInHand();
			// The selection is saved before the champion card is focused and restored after, so
			// the focus does not move the input selection.
			IGameUIComponent prevSelected = InputManager.Inst.GetSelectedGameUIComponent(false);
			handUI.GetSelectionBehaviour().FocusCard(championIndex);
			handUI.HideFocusedCardTooltips();
			InputManager.Inst.SelectGameUIComponent(prevSelected, true);

			yield return CoreUtil.WaitForSecondsOrBreak(0.2f);
			// ShowScreen hands back the screen only through its callback, so the cutout must wait
			// until that has run.
			yield return new WaitWhile(() => { return dialogScreen == null; });

			RectTransform cardPos = handUI.GetFocusedCardUI().rectTransform;
			dialogScreen.ShowCutout(new CutoutOverlay.Data
			{
				targetRectTransform = cardPos,
				shape = CutoutOverlay.Shape.Rectangle,
			});

			// callbackClose sets this flag, so the prompt stays up until the player dismisses it.
			yield return new WaitUntil(() => { return dialogClosed; });
			dialogScreen?.ClearCutout();

			// In navigation input modes the champion card stays focused, and in other modes it is
			// unfocused.
			if (!InputManager.Inst.currentInputModeUsesNavigation)
			{
				handUI.GetSelectionBehaviour().UnFocusCard();
			}
			saveManager.MarkOneTimeMessageComplete(OneTimeMessage.FirstMonsterPlayed);
		}
	}

	public IEnumerator TryCapacityIntroCoroutine(MonsterManager monsterManager, RoomManager roomManager)
	{
		// The prompt needs at least two monsters. If the capacity UI is hidden it exits without
		// marking, so a later call can try again.
		if (!saveManager.HasSeenOneTimeMessage(OneTimeMessage.Capacity) && monsterManager.GetNumCharacters() >= 2)
		{
			RoomUI roomUI = roomManager.GetRoomUI();

			RoomCapacityUI playableRoom = roomManager.GetRoomUI()?.GetRoomCapacityUI();
			if (!playableRoom.Visible)
			{
				yield break;
			}
			RectTransform targetTransform = playableRoom.GetContentRectTransform();

			yield return CoreUtil.WaitForSecondsOrBreak(1f);

			yield return screenManager.WaitForDialog(new Dialog.Data
			{
				content = OneTimeMessageUtil.GetLocalizedText(OneTimeMessage.Capacity),
				anchor = Dialog.Anchor.Right,
				showOverlay = false,
			},
			new CutoutOverlay.Data
			{
				targetRectTransform = targetTransform,
				outline = true
			});

			saveManager.MarkOneTimeMessageComplete(OneTimeMessage.Capacity);
		}
	}

	public IEnumerator TryWurmkinFirstPlayedIntroCoroutine()
	{
		if (!saveManager.HasSeenOneTimeMessage(OneTimeMessage.FirstWurmkinPlayed))
		{
			Hud hud = screenManager.GetScreen(ScreenName.Hud) as Hud;
			// If the HUD is missing or has no visible blessing, the coroutine exits without
			// marking, so the message can show later.
			RectTransform wurmkinBlessingPos = hud?.GetFirstVisibleBlessingTransform();
			if (wurmkinBlessingPos == null)
			{
				yield break;
			}

			yield return screenManager.WaitForDialog(new Dialog.Data
			{
				content = OneTimeMessageUtil.GetLocalizedText(OneTimeMessage.FirstWurmkinPlayed),
				anchor = Dialog.Anchor.Center,
				showOverlay = false,
			},
			new CutoutOverlay.Data
			{
				targetRectTransform = wurmkinBlessingPos,
				outline = true,
			});
			saveManager.MarkOneTimeMessageComplete(OneTimeMessage.FirstWurmkinPlayed);
		}
	}

	public IEnumerator TryChargedEchoesCapacityIntroCoroutine(RoomManager roomManager)
	{
		if (!saveManager.HasSeenOneTimeMessage(OneTimeMessage.ChargedEchoesCapacity))
		{
			RoomUI roomUI = roomManager.GetRoomUI();
			RoomCorruptionUI chargedEchoesRoom = roomUI?.GetRoomCorruptionUI();
			// A missing or hidden room UI exits without marking the message as seen.
			if (chargedEchoesRoom == null || !chargedEchoesRoom.Visible)
			{
				yield break;
			}

			RectTransform targetTransform = chargedEchoesRoom.GetContentRectTransform();

			yield return screenManager.WaitForDialog(new Dialog.Data
			{
				content = OneTimeMessageUtil.GetLocalizedText(OneTimeMessage.ChargedEchoesCapacity),
				anchor = Dialog.Anchor.Right,
				showOverlay = false,
			},
			new CutoutOverlay.Data
			{
				targetRectTransform = targetTransform,
				outline = true
			});

			saveManager.MarkOneTimeMessageComplete(OneTimeMessage.ChargedEchoesCapacity);
		}
	}

	public IEnumerator TryCombatIntroCoroutine()
	{
		if (!saveManager.HasSeenOneTimeMessage(OneTimeMessage.CombatIntro))
		{
			yield return screenManager.WaitForDialog(new Dialog.Data
			{
				content = OneTimeMessageUtil.GetLocalizedText(OneTimeMessage.CombatIntro),
				anchor = Dialog.Anchor.Bottom,
				showOverlay = false,
			});
			saveManager.MarkOneTimeMessageComplete(OneTimeMessage.CombatIntro);
		}
	}

	public IEnumerator TryExhaustIntroCoroutine()
	{
		if (!saveManager.HasSeenOneTimeMessage(OneTimeMessage.ExhaustIntro))
		{
			yield return CoreUtil.WaitForSecondsOrBreak(saveManager.GetBalanceData().GetFtueTimingData().exhaustIntroPause);

			GameScreen gameScreen = screenManager.GetScreen(ScreenName.Game) as GameScreen;
			Vector3 pos = gameScreen.GetConsumePileLocation(true, false);

			// This dialog does not block input and closes on any click, so play continues around
			// it.
			yield return screenManager.WaitForDialog(new Dialog.Data
			{
				content = OneTimeMessageUtil.GetLocalizedText(OneTimeMessage.ExhaustIntro),
				anchor = Dialog.Anchor.Top,
				showOverlay = false,
				overlayBlocksInteraction = false,
				clickAnywhereToClose = true
			},
			new CutoutOverlay.Data
			{
				pos = pos,
				sizeFactor = new Vector2(0.1f, 0),
				overlayOpacity = 0.9f,
				outline = true,
			});

			saveManager.MarkOneTimeMessageComplete(OneTimeMessage.ExhaustIntro);
		}
	}

	public IEnumerator TrySpeedUpCombatIntroCoroutine()
	{
		// This prompt is skipped while the current distance is 0.
		if (!saveManager.HasSeenOneTimeMessage(OneTimeMessage.SpeedUpCombat) && saveManager.GetCurrentDistance() > 0)
		{
			Hud hud = screenManager.GetScreen(ScreenName.Hud) as Hud;
			RectTransform gameSpeedButtonTransform = hud.GetGameSpeedButtonTransform();

			yield return screenManager.WaitForDialog(new Dialog.Data
			{
				content = OneTimeMessageUtil.GetLocalizedText(OneTimeMessage.SpeedUpCombat),
				anchor = Dialog.Anchor.Center,
				showOverlay = false,
				overlayBlocksInteraction = false,
				clickAnywhereToClose = true
			},
			new CutoutOverlay.Data
			{
				targetRectTransform = gameSpeedButtonTransform,
				overlayOpacity = 0.9f,
				outline = true
			});

			saveManager.MarkOneTimeMessageComplete(OneTimeMessage.SpeedUpCombat);
		}
	}

	public IEnumerator TryShowTriggerUnitIntroCoroutine(HeroManager heroManager)
	{
		if (!saveManager.HasSeenOneTimeMessage(OneTimeMessage.TriggerUnit) && heroManager.HasCharacterWithVisibleTrigger())
		{
			yield return CoreUtil.WaitForSecondsOrBreak(saveManager.GetBalanceData().GetFtueTimingData().triggerUnitIntroPause);

			Vector3 top = heroManager.GetCharacterWithVisibleTrigger().GetCharacterUI().GetProjectileStartPt(VfxAtLoc.Location.CharacterCenter);
			Vector3 cutoutPos = heroManager.GameCamera.mainCamera.WorldToScreenPoint(top);

			yield return screenManager.WaitForDialog(new Dialog.Data
			{
				content = OneTimeMessageUtil.GetLocalizedText(OneTimeMessage.TriggerUnit),
				anchor = Dialog.Anchor.Left,
				showOverlay = false
			},
			new CutoutOverlay.Data
			{
				pos = cutoutPos,
				sizeFactor = new Vector2(0.275f, 0),
			});

			saveManager.MarkOneTimeMessageComplete(OneTimeMessage.TriggerUnit);
		}
	}

	/// <summary>
	/// A room qualifies only if it is not the pyre room and holds both heroes and monsters.
	/// </summary>
	private bool ValidateRoomForBattlePreview(RoomState room)
	{
		return !room.GetIsPyreRoom()
			&& room.HasCharacters(Team.Type.Heroes)
			&& room.HasCharacters(Team.Type.Monsters);
	}

	/// <summary>
	/// Turns battle preview on once, when neither preview message has been seen, the distance is
	/// above 0 and some room qualifies. The first qualifying room ends the search. If no room
	/// qualifies nothing is marked, so a later call retries.
	/// </summary>
	public void TryAutoEnableBattlePreview(RoomManager roomManager)
	{
		if (!saveManager.HasSeenOneTimeMessage(OneTimeMessage.EnableBattlePreview)
			&& !saveManager.HasSeenOneTimeMessage(OneTimeMessage.BattlePreviewIntro)
			&& saveManager.GetCurrentDistance() > 0)
		{
			int numRooms = roomManager.GetNumRooms();
			for (int i = 0; i < numRooms; ++i)
			{
				RoomState room = roomManager.GetRoom(i);
				if (ValidateRoomForBattlePreview(room))
				{
					// Toggle flips the setting, so it is called only when the setting is off; this
					// leaves it on either way.
					if (!saveManager.GetBattlePreviewEnabled())
					{
						saveManager.ToggleBattlePreviewEnabled();
					}

					saveManager.MarkOneTimeMessageComplete(OneTimeMessage.EnableBattlePreview);
					break;
				}
			}
		}
	}

	/// <summary>
	/// The screenManager parameter hides the field of the same name and is used throughout the
	/// body.
	/// </summary>
	public IEnumerator TryShowBattlePreviewIntroCoroutine(MonsterManager monsterManager, RoomManager roomManager, ScreenManager screenManager)
	{
		if (!saveManager.HasSeenOneTimeMessage(OneTimeMessage.BattlePreviewIntro) && !screenManager.GetScreenActive(ScreenName.Settings))
		{
			RoomUI roomUI = roomManager.GetRoomUI();

			// The selected room is used if it qualifies. Otherwise the first qualifying room is
			// selected, and the coroutine waits for that selection to finish.
			RoomState targetRoom = roomManager.GetRoom(roomUI.GetSelectedRoom());
			if (!ValidateRoomForBattlePreview(targetRoom))
			{
				targetRoom = null;
				for (int i = 0; i < roomManager.GetNumRooms(); ++i)
				{
					RoomState room = roomManager.GetRoom(i);
					if (ValidateRoomForBattlePreview(room))
					{
						targetRoom = room;
						yield return roomUI.SetSelectedRoom(i);
						break;
					}
				}
			}

			// With no qualifying room or no monster in it, this is null and the coroutine exits
			// without marking.
			CharacterState targetCharacter = targetRoom?.GetFirstFilledMonsterPoint()?.GetCharacterState();
			if (targetCharacter == null)
			{
				yield break;
			}

			RectTransform targetTransform = targetCharacter.GetCharacterUI().GetHealthBarUI().GetHealthPreviewTransform();
			Vector3 cutoutPos = roomUI.GameCamera.mainCamera.WorldToScreenPoint(targetTransform.position);

			yield return screenManager.WaitForDialog(new Dialog.Data
			{
				content = OneTimeMessageUtil.GetLocalizedText(OneTimeMessage.BattlePreviewIntro),
				anchor = Dialog.Anchor.Top,
				showOverlay = false,
			},
			new CutoutOverlay.Data
			{
				pos = cutoutPos,
				sizeFactor = new Vector2(0.05f, 0),
				overlayOpacity = 0.9f,
				outline = true
			});

			saveManager.MarkOneTimeMessageComplete(OneTimeMessage.BattlePreviewIntro);
		}
	}

	public IEnumerator TryShowFullRoomCoroutine(RoomManager roomManager)
	{
		if (saveManager.PreviewMode)
		{
			yield break;
		}

		if (!saveManager.HasSeenOneTimeMessage(OneTimeMessage.FullRoomSituation))
		{
			int numSpawnPointsPerFloor = saveManager.GetNumSpawnPointsPerFloor();
			// The first room in index order whose monster or hero count reaches the per-floor
			// spawn point count is selected and explained once. With 4 spawn points, a room
			// holding 4 monsters triggers it.
			int numRooms = roomManager.GetNumRooms() - 1; // skip Pyre Room, it has no capacity
			for (int i = 0; i < numRooms; ++i)
			{
				RoomState room = roomManager.GetRoom(i);
				if (room.GetNumCharacters(Team.Type.Monsters, true) >= numSpawnPointsPerFloor || room.GetNumCharacters(Team.Type.Heroes, false) >= numSpawnPointsPerFloor)
				{
					yield return roomManager.GetRoomUI().SetSelectedRoom(i);
					yield return screenManager.WaitForDialog(new Dialog.Data
					{
						content = OneTimeMessageUtil.GetLocalizedText(OneTimeMessage.FullRoomSituation),
						anchor = Dialog.Anchor.Bottom,
						showOverlay = false,
					});
					saveManager.MarkOneTimeMessageComplete(OneTimeMessage.FullRoomSituation);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Runs endTurnCallback at once, unless the warning is unseen and a champion is still in hand;
	/// then it asks for confirmation.
	/// </summary>
	public void ConfirmEndMonsterTurn(System.Action endTurnCallback)
	{
		if (!saveManager.HasSeenOneTimeMessage(OneTimeMessage.EndTurnWithoutPlayingChampion) && cardManager.HasChampionInHand())
		{
			// The message is marked before the player answers, so the confirmation can appear at
			// most once, whatever the choice.
			saveManager.MarkOneTimeMessageComplete(OneTimeMessage.EndTurnWithoutPlayingChampion);
			// Only confirming ends the turn, because the cancel action is null.
			screenManager.ShowConfirmationDialog(OneTimeMessageUtil.GetLocalizedText(OneTimeMessage.EndTurnWithoutPlayingChampion), endTurnCallback, null, Dialog.Anchor.Center);
		}
		else
		{
			endTurnCallback();
		}
	}
	#endregion

	#region Signals
	private void HandleCardPlayedSignal(CardState playedCard)
	{
		// Playing a champion marks the warning as seen, so ConfirmEndMonsterTurn will never raise
		// it afterwards.
		if (playedCard.IsChampionCard())
		{
			saveManager.MarkOneTimeMessageComplete(OneTimeMessage.EndTurnWithoutPlayingChampion);
		}
	}
	#endregion

	public void NewProviderAvailable(IProvider newProvider)
	{
		DepInjector.MapProvider(newProvider, ref saveManager);
		DepInjector.MapProvider(newProvider, ref screenManager);
		DepInjector.MapProvider(newProvider, ref statusEffectManager);
		// MapProvider reports whether it mapped the card manager, and the listener is added only
		// then; OnDestroy removes it.
		if (DepInjector.MapProvider(newProvider, ref cardManager))
		{
			cardManager.cardPlayedSignal.AddListener(HandleCardPlayedSignal);
		}
	}

	public void NewProviderFullyInstalled(IProvider newProvider) { }
	public void ProviderRemoved(IProvider removeProvider) { }
}
