/*
 * Supplies default behaviour for card effects, so a concrete effect only has to implement the
 * coroutine that applies it. The defaults let an effect pass every test, accept any target, run in
 * preview and be played anywhere unless a subclass overrides them. The protected helpers give
 * subclasses shared target filtering, popup notifications and room lookup.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix.Logging;

public abstract class CardEffectBase : ICardEffect
{
	public abstract IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams);
	public virtual bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
	{
		return true;
	}

	public virtual bool TestEffectOnTarget(CardEffectState cardEffectState, CardEffectParams cardEffectParams, CharacterState target)
	{
		return true;
	}

	public virtual bool CanPlayAfterBossDead => true;
	public virtual bool CanApplyInPreviewMode => true;

	/// <summary>
	/// [MTF] Can this card be played in the engine room?
	/// </summary>
	public virtual bool CanPlayInEngineRoom => true;

	public virtual bool CanRandomizeTargetMode => true;

	public virtual string GetCardText(CardEffectState cardEffectState, RelicManager relicManager = null)
	{
		return string.Empty;
	}

	public virtual string GetHintText(CardEffectState cardEffectState, CharacterState selfTarget)
	{
		return string.Empty;
	}

	public virtual void GetTooltipsStatusList(CardEffectState cardEffectState, ref List<string> outStatusIdList)
	{
	}

	public virtual string GetActivatedDescription(CardEffectState cardEffectState)
	{
		// The key comes from the concrete runtime type, so a subclass named FooEffect looks up
		// "FooEffect_Activated". If that key has no translation, the method returns null rather
		// than the raw key.
		string text = $"{GetType().Name}_Activated";
		if (!text.HasTranslation())
		{
			return null;
		}
		return text.Localize(null);
	}

	public virtual string GetDescriptionAsTrait(CardEffectState cardEffectState)
	{
		return null;
	}

	public virtual void Setup(CardEffectState cardEffectState)
	{
	}

	public virtual bool IsTriggerStackable => false;

	public virtual bool HasRandomTarget(CardEffectState cardEffectState, CombatManager combatManager)
	{
		// By default only the random-in-room target mode counts as a random target.
		return cardEffectState.GetTargetMode() == TargetMode.RandomInRoom;
	}

	protected bool IsTargetValid(CardEffectState cardEffectState, CharacterState target, bool doSubtypeCheck = false)
	{
		// The subtype check runs only when a caller asks for it. When the state is set to ignore
		// bosses, outer train bosses and minibosses are rejected alike.
		if (doSubtypeCheck && !target.GetCharacterManager().DoesCharacterPassSubtypeCheck(target, cardEffectState.GetParamSubtype()))
		{
			return false;
		}
		if (cardEffectState.GetTargetIgnoreBosses() && (target.IsOuterTrainBoss() || target.IsMiniboss()))
		{
			return false;
		}
		return true;
	}

	protected void NotifyHealthEffectTriggered(SaveManager saveManager, PopupNotificationManager popupNotificationManager, string text, CharacterUI source)
	{
		if (popupNotificationManager == null || saveManager == null)
		{
			Log.Warning(LogGroups.Gameplay, "Failed to show card effect notification, missing dependencies.");
			return;
		}
		// Preview runs and empty text show no popup, while missing managers only log a warning.
		if (saveManager.PreviewMode || text.IsNullOrEmpty())
		{
			return;
		}
		PopupNotificationUI.NotificationData data = new PopupNotificationUI.NotificationData
		{
			text = text,
			colorType = ColorDisplayData.ColorType.Default,
			source = PopupNotificationUI.Source.General,
			forceUseCountLabel = true
		};
		popupNotificationManager.ShowNotification(data, source);
	}

	protected static RoomState GetSelectedRoom(CardEffectParams cardEffectParams)
	{
		// An explicit room index takes priority, and otherwise the first target's room is used.
		// For example, with selectedRoom at -1 and no targets, the method returns null.
		if (cardEffectParams.selectedRoom >= 0)
		{
			return cardEffectParams.roomManager.GetRoom(cardEffectParams.selectedRoom);
		}
		if (cardEffectParams.targets.Count > 0)
		{
			return cardEffectParams.roomManager.GetRoom(cardEffectParams.targets[0].GetCurrentRoomIndex());
		}
		return null;
	}
}
