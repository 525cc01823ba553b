/*
 * Per-character runtime copy of a CharacterTriggerData. Setup snapshots the trigger type, display
 * keys and flags, and builds one CardEffectState for each effect data with the source team. Setup
 * appends to the effect list without clearing it, so a second call adds a second copy of every
 * effect. Effects can be filtered by whether their card effect is trigger-stackable. An effect
 * flagged to override trigger UI forces the trigger onto the character display and tooltips even
 * when the trigger type is normally hidden.
 */
#define LANSALIX_LOGGING_ENABLED
using System;
using System.Collections.Generic;
using System.Text;
using LansaLix;
using LansaLix.Logging;

public sealed class CharacterTriggerState : ILocalizationEffectPower
{
   public int tooltipPriority { get; set; }
   private CharacterTriggerData.Trigger trigger;
   private CharacterTriggerData originalTriggerData;
   private string triggerKeywordText;
   private string triggerDescriptionKey;
   private string triggerNotificationKey;
   private string bonusTriggerNotificationKey;
   private bool displayEffectHintText;
   private bool hideTriggerTooltip;
   /// <summary>
   /// Gates only ShouldDisplayOnCharacter; tooltips and notifications ignore it.
   /// </summary>
   public bool canDisplayOnCharacter { get; set; } = true;
   private List<CardEffectState> effects = new List<CardEffectState>();

   public void Setup(CharacterTriggerData triggerData, Team.Type triggerSourceTeamType, SaveManager saveManager)
   {
      Log.Verbose(LogGroups.Gameplay, string.Format("Running CharacterTriggerState.Setup for {0} and team {1}", triggerData.GetTrigger(), triggerSourceTeamType));
      originalTriggerData = triggerData;
      trigger = triggerData.GetTrigger();
      SetupEffects(triggerData, triggerSourceTeamType, saveManager);
      triggerKeywordText = triggerData.GetKeywordText(false);
      triggerDescriptionKey = triggerData.GetDescriptionKey();
      // With a null saveManager the notification key stays null, while the other fields are still
      // filled.
      triggerNotificationKey = saveManager?.GetBalanceData().GetStatusEffectsDisplayData().GetNotificationTriggeredKey(trigger);
      bonusTriggerNotificationKey = triggerData.GetBonusTriggerKey();
      displayEffectHintText = triggerData.GetDisplayEffectHintText();
      hideTriggerTooltip = triggerData.GetHideTriggerTooltip();
   }

   private void SetupEffects(CharacterTriggerData triggerData, Team.Type effectsSournceTeamType, SaveManager saveManager)
   {
      List<CardEffectData> effectDatas = triggerData.GetEffects();
      for (int i = 0; i < effectDatas.Count; i++)
      {
         CardEffectState effectState = new CardEffectState();
         effectState.Setup(effectDatas[i], effectsSournceTeamType, saveManager);
         effects.Add(effectState);
      }
   }

   public CharacterTriggerData GetTriggerData()
   {
      return originalTriggerData;
   }

   public CharacterTriggerData.Trigger GetTrigger()
   {
      return trigger;
   }

   /// <summary>
   /// Returns a new list on each call holding only the effects whose card effect is
   /// trigger-stackable, in their original order.
   /// </summary>
   public List<CardEffectState> GetTriggerStackableEffect()
   {
      List<CardEffectState> stackableEffects = new List<CardEffectState>();
      for (int i = 0; i < effects.Count; i++)
      {
         if (effects[i].GetCardEffect().IsTriggerStackable)
         {
            stackableEffects.Add(effects[i]);
         }
      }
      return stackableEffects;
   }

   /// <summary>
   /// With getStackable true, the internal list itself is returned, so changes to it alter this
   /// state. With false, a filtered copy is returned; for example, [A stackable, B, C stackable]
   /// gives [B]. The loop runs backward so RemoveAt does not skip the element after a removed one.
   /// </summary>
   public List<CardEffectState> GetEffects(bool getStackable = true)
   {
      List<CardEffectState> result = effects;
      if (!getStackable)
      {
         result = new List<CardEffectState>(effects);
         for (int i = result.Count - 1; i >= 0; i--)
         {
            if (result[i].GetCardEffect().IsTriggerStackable)
            {
               result.RemoveAt(i);
            }
         }
      }
      return result;
   }

   public string GetKeywordText()
   {
      return triggerKeywordText;
   }

   public string GetDescriptionKey()
   {
      return triggerDescriptionKey;
   }

   public string GetNotificationKey()
   {
      return triggerNotificationKey;
   }

   public string GetBonusNotificationKey()
   {
      return bonusTriggerNotificationKey;
   }

   public bool GetDisplayEffectHintText()
   {
      return displayEffectHintText;
   }

   public bool GetHideTriggerTooltip()
   {
      return hideTriggerTooltip;
   }

   /// <summary>
   /// One builder shared by all instances; each call clears it before use.
   /// </summary>
   private static StringBuilder stringBuilder = new StringBuilder();

   /// <summary>
   /// Concatenates the hint text of every effect in list order with no separator, so no effects
   /// give an empty string.
   /// </summary>
   public string GetEffectHintText(CharacterState selfTarget)
   {
      stringBuilder.Clear();
      foreach (CardEffectState effect in effects)
      {
         stringBuilder.Append(effect.GetCardEffect().GetHintText(effect, selfTarget));
      }
      return stringBuilder.ToString();
   }

   public bool ShouldDisplayOnCharacter()
   {
      // The vetoes are checked first, so even an override effect cannot show a trigger with
      // hideTriggerTooltip set or canDisplayOnCharacter false.
      if (!canDisplayOnCharacter || hideTriggerTooltip)
      {
         return false;
      }
      // An override effect shows the trigger even when its type is in the static hidden list.
      if (TryGetTriggerOverrideEffect() != null)
      {
         return true;
      }
      return CharacterTriggerData.ShouldDisplayOnCharacter(trigger);
   }

   /// <summary>
   /// Same order as ShouldDisplayOnCharacter, but canDisplayOnCharacter is not checked.
   /// </summary>
   public bool ShouldDisplayOnCharacterTooltips()
   {
      if (hideTriggerTooltip)
      {
         return false;
      }
      if (TryGetTriggerOverrideEffect() != null)
      {
         return true;
      }
      return CharacterTriggerData.ShouldDisplayOnCharacterTooltips(trigger);
   }

   public bool ShouldShowTriggerNotification()
   {
      // Neither the override effect nor canDisplayOnCharacter affects notifications; only the
      // static rule and hideTriggerTooltip do.
      return CharacterTriggerData.ShouldShowTriggerNotifications(trigger) && !GetHideTriggerTooltip();
   }

   /// <summary>
   /// Returns the first effect flagged to override trigger UI, or null when none is flagged.
   /// </summary>
   public CardEffectState TryGetTriggerOverrideEffect()
   {
      foreach (CardEffectState effect in effects)
      {
         if (effect.GetShouldOverrideTriggerUI())
         {
            return effect;
         }
      }
      return null;
   }

   public string GetDebugName()
   {
      // Uses the same prefix as the data class, for example "CharacterTriggerData-OnDeath".
      return string.Format("CharacterTriggerData-{0}", trigger);
   }

   public int GetNumEffects()
   {
      return effects.Count;
   }

   public ICardEffectDataOrState GetEffectDataOrState(int effectIdx)
   {
      return effects[effectIdx];
   }

   public int GetNumTraits()
   {
      return 0;
   }

   public ICardTraitDataOrState GetCardTraitDataOrState(int traitIdx)
   {
      return null;
   }

   public string GetLocalizationParameterValue(string param, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext)
   {
      // Passes true as the last argument, where CharacterTriggerData passes false.
      return CardState.GetCardTextReplacementValue(this, relicManager, saveManager, characterContext, param, true);
   }

   public int? GetLocalizationParameterPluralAmount(string param, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext)
   {
      bool found;
      return CardTextReplacements.GetCardTextReplacementIntegerValue(this, relicManager, saveManager, characterContext, param, out found);
   }

   public int GetCardPlayedCostStatModifier()
   {
      return 0;
   }
}
