/*
 * Shared base for relic effects. Initialize stores the relic state, the relic data and the effect
 * data, and builds this instance's list of conditions. The other members test that list, update it
 * on triggers and duration ends, and render it as count text. The notification helpers send
 * triggers to the relic manager and can show a popup on a character or a room. A timing helper
 * waits between effect stages, except for covenants.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class RelicEffectBase : IRelicEffect
{
	public RelicData SourceRelicData => _srcRelicData;

	public RelicState SourceRelicState => _srcRelicState;

	public RelicEffectData SourceRelicEffectData => _srcRelicEffectData;

	public virtual bool CanApplyInPreviewMode => false;

	public virtual bool ContainsMetaCondition => false;

	public virtual bool CanShowNotifications => _srcRelicData?.CanShowNotifications ?? false;

	protected RelicState _srcRelicState;
	protected RelicData _srcRelicData;
	protected RelicEffectData _srcRelicEffectData;
	/// <summary>
	/// Initialize fills this from Copy() of each condition in the effect data. OnTrigger,
	/// UpdateConditionsOnDurationEnd and AppendConditionCountDisplay loop over it without a null
	/// check, so Initialize must run before them.
	/// </summary>
	protected List<RelicEffectCondition> _effectConditions;

	public virtual void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		_srcRelicState = relicState;
		_srcRelicData = relicData;
		_srcRelicEffectData = relicEffectData;
		_effectConditions = new List<RelicEffectCondition>();
		foreach (RelicEffectCondition effectCondition in relicEffectData.GetEffectConditions())
		{
			_effectConditions.Add(effectCondition.Copy());
		}
		foreach (RelicEffectCondition effectCondition2 in _effectConditions)
		{
			effectCondition2.Reset();
		}
	}

	/// <summary>
	/// Every condition must hold, and the loop stops at the first false one. A null list (before
	/// Initialize) or an empty list returns true.
	/// </summary>
	public virtual bool AreConditionsTrue(CardStatistics cardStatistics)
	{
		if (_effectConditions != null)
		{
			foreach (RelicEffectCondition effectCondition in _effectConditions)
			{
				if (!effectCondition.IsTrue(cardStatistics))
				{
					return false;
				}
			}
		}
		return true;
	}

	public virtual void OnTrigger(CardStatistics cardStatistics)
	{
		foreach (RelicEffectCondition effectCondition in _effectConditions)
		{
			effectCondition.RecordEffectTrigger(cardStatistics);
		}
	}

	public virtual void UpdateConditionsOnDurationEnd(CardStatistics.EntryDuration duration)
	{
		foreach (RelicEffectCondition effectCondition in _effectConditions)
		{
			effectCondition.HandleDurationEnd(duration);
		}
	}

	public virtual IEnumerator OnCharacterAdded(CharacterState character, CardState fromCard, RelicManager relicManager, SaveManager saveManager, PlayerManager playerManager, RoomManager roomManager, CombatManager combatManager, CardManager cardManager)
	{
		yield break;
	}

	public virtual void OnCharacterStatusEffectApplied(CharacterState character, StatusEffectState statusEffect, RelicManager relicManager, SaveManager saveManager, bool spawnEffect)
	{
	}

	public virtual string GetActivatedDescription()
	{
		return _srcRelicState.GetRelicActivatedKey().Localize();
	}

	public AdditionalTooltipData[] GetAdditionalTooltips()
	{
		return _srcRelicEffectData.GetAdditionalTooltips();
	}

	public bool GetTriggerTooltipsSuppressed()
	{
		return _srcRelicEffectData.GetTriggerTooltipsSuppressed();
	}

	/// <summary>
	/// Joins the non-blank condition counts with ", ". The separator is added whenever the builder
	/// already has text, including text added before this call. Conditions giving "1/3", "" and
	/// "2/5" on an empty builder produce "1/3, 2/5".
	/// </summary>
	public virtual void AppendConditionCountDisplay(StringBuilder stringBuilder, CardStatistics cardStatistics)
	{
		foreach (RelicEffectCondition effectCondition in _effectConditions)
		{
			string countDisplayString = effectCondition.GetCountDisplayString(cardStatistics);
			if (!string.IsNullOrWhiteSpace(countDisplayString))
			{
				if (stringBuilder.Length > 0)
				{
					stringBuilder.Append(", ");
				}
				stringBuilder.Append(countDisplayString);
			}
		}
	}

	protected enum TimingContext
	{
		PreFire,
		PostFire
	}

	/// <summary>
	/// Does nothing when there is no relic manager or in preview mode. The activation popup appears
	/// only when a character UI is given and CanShowNotifications allows it.
	/// </summary>
	protected void NotifyRelicTriggered(RelicManager relicManager, CharacterUI characterSource = null)
	{
		if (relicManager != null && !relicManager.PreviewMode)
		{
			relicManager.NotifyRelicTriggered(_srcRelicState, this);
			if (characterSource != null && CanShowNotifications)
			{
				relicManager.ShowRelicActivated(_srcRelicState.GetIcon(), GetActivatedDescription(), characterSource);
			}
		}
	}

	protected void NotifyRelicTriggered(RelicManager relicManager, CharacterState character)
	{
		// A destroyed character is treated as null, so the trigger is still recorded but no popup
		// is shown.
		if (character != null && character.IsDestroyed)
		{
			character = null;
		}
		NotifyRelicTriggered(relicManager, character?.GetCharacterUI());
	}

	/// <summary>
	/// With a room manager, the trigger is credited to the currently selected room; without one, it
	/// is recorded with no popup.
	/// </summary>
	protected void NotifyRoomRelicTriggered(RelicEffectParams relicEffectParams)
	{
		if (relicEffectParams.roomManager != null)
		{
			int selectedRoom = relicEffectParams.roomManager.GetSelectedRoom();
			RoomState room = relicEffectParams.roomManager.GetRoom(selectedRoom);
			NotifyRelicTriggered(relicEffectParams.relicManager, room);
		}
		else
		{
			NotifyRelicTriggered(relicEffectParams.relicManager);
		}
	}

	/// <summary>
	/// Unlike the character path, this always shows the room popup, with no preview or
	/// CanShowNotifications check. It records the trigger for every source except covenant data.
	/// </summary>
	protected void NotifyRelicTriggered(RelicManager relicManager, RoomState roomState)
	{
		relicManager.ShowRelicActivated(_srcRelicState.GetIcon(), GetActivatedDescription(), roomState);
		if (!(_srcRelicData is CovenantData))
		{
			relicManager.NotifyRelicTriggered(_srcRelicState, this);
		}
	}

	public ICardEffectDataOrState GetCardEffectDataOrState()
	{
		return _srcRelicEffectData;
	}

	/// <summary>
	/// Yields nothing for covenants or when there is no save manager. Otherwise it waits the active
	/// timing's pre-fire or post-fire relic delay.
	/// </summary>
	protected IEnumerator TimingYieldIfNonCovenant(TimingContext timingContext, SaveManager saveManager)
	{
		if (_srcRelicData is CovenantData || saveManager == null)
		{
			yield break;
		}
		float waitSeconds = ((timingContext == TimingContext.PreFire) ? saveManager.GetActiveTiming().RelicEffectPreFire : saveManager.GetActiveTiming().RelicEffectPostFire);
		yield return CoreUtil.WaitForSecondsOrBreak(waitSeconds);
	}
}
