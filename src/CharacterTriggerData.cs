/*
 * Serializable definition of one character trigger: the event it answers (Trigger), the card
 * effects it runs, and the localization keys and flags used to show it. Keyword and tooltip texts
 * are built from a static table that maps each trigger to a localization expression root, with a
 * suffix appended. A static hidden list drives the display and notification predicates. Through
 * ILocalizationEffectPower it exposes its effects, so card text replacement can fill parameters in
 * its description. CharacterTriggerState.Setup copies these values into runtime state.
 */
#define LANSALIX_LOGGING_ENABLED
using System;
using System.Collections.Generic;
using UnityEngine;
using LansaLix.Logging;

[Serializable]
public class CharacterTriggerData : ILocalizationEffectPower
{
   public enum DisplayCategory
   {
      Normal,
      Persistent,
      Heal
   }
   /// <summary>
   /// The field holding this enum is serialized, and Unity stores enums as integers. PreCombat = 12
   /// skips 9 to 11, so every later member is numbered from 13 on; inserting or reordering members
   /// changes what saved data refers to.
   /// </summary>
   public enum Trigger
   {
      OnDeath,
      PostCombat,
      OnSpawn,
      OnAttacking,
      OnKill,
      OnAnyHeroDeathOnFloor,
      OnAnyMonsterDeathOnFloor,
      OnHeal,
      OnTeamTurnBegin,
      PreCombat = 12,
      PostAscension,
      PostCombatHealing,
      OnHit,
      AfterSpawnEnchant,
      PostDescension,
      OnAnyUnitDeathOnFloor,
      CardSpellPlayed,
      CardMonsterPlayed,
      EndTurnPreHandDiscard,
      OnFeed,
      OnEaten,
      OnTurnBegin,
      OnBurnout,
      OnSpawnNotFromCard,
      OnUnscaledSpawn,
      PostAttemptedAscension,
      PostAttemptedDescension,
      OnHatched,
      CardCorruptPlayed,
      CorruptionAdded,
      OnArmorAdded,
      OnFoodSpawn,
      CardExhausted,
      OnEndOfCombat,
      OnRemoveHatch
   }
   public static readonly List<CharacterTriggerData.Trigger> TriggersWithoutDelay = new List<CharacterTriggerData.Trigger>
   {
      CharacterTriggerData.Trigger.OnAttacking,
      CharacterTriggerData.Trigger.OnKill
   };
   /// <summary>
   /// Every Trigger member has an entry, so a new member needs one here or GetTriggerText logs an
   /// error and returns empty text. OnSpawnNotFromCard reuses OnSpawn's root and OnRemoveHatch
   /// reuses PostCombat's root. OnUnscaledSpawn's empty entry yields empty text without an error.
   /// </summary>
   public static readonly Dictionary<CharacterTriggerData.Trigger, string> TriggerToLocalizationExpression = new Dictionary<CharacterTriggerData.Trigger, string>
   {
      { CharacterTriggerData.Trigger.OnDeath, "Trigger_OnDeath" },
      { CharacterTriggerData.Trigger.PostCombat, "Trigger_PostCombat" },
      { CharacterTriggerData.Trigger.OnSpawn, "Trigger_OnSpawn" },
      { CharacterTriggerData.Trigger.OnSpawnNotFromCard, "Trigger_OnSpawn" },
      { CharacterTriggerData.Trigger.AfterSpawnEnchant, "Trigger_AfterSpawnEnchant" },
      { CharacterTriggerData.Trigger.OnAttacking, "Trigger_OnAttacking" },
      { CharacterTriggerData.Trigger.OnHit, "Trigger_OnHit" },
      { CharacterTriggerData.Trigger.OnKill, "Trigger_OnKill_CharacterTriggerData" },
      { CharacterTriggerData.Trigger.OnAnyHeroDeathOnFloor, "Trigger_OnAnyHeroDeathOnFloor" },
      { CharacterTriggerData.Trigger.OnAnyMonsterDeathOnFloor, "Trigger_OnAnyMonsterDeathOnFloor" },
      { CharacterTriggerData.Trigger.OnAnyUnitDeathOnFloor, "Trigger_OnAnyUnitDeathOnFloor" },
      { CharacterTriggerData.Trigger.OnHeal, "Trigger_OnHeal" },
      { CharacterTriggerData.Trigger.OnTeamTurnBegin, "Trigger_OnTeamTurnBegin" },
      { CharacterTriggerData.Trigger.PreCombat, "Trigger_PreCombat" },
      { CharacterTriggerData.Trigger.PostAscension, "Trigger_PostAscension" },
      { CharacterTriggerData.Trigger.PostDescension, "Trigger_PostDescension" },
      { CharacterTriggerData.Trigger.PostCombatHealing, "Trigger_PostCombatCharacterAbility" },
      { CharacterTriggerData.Trigger.CardSpellPlayed, "Trigger_CardSpellPlayed" },
      { CharacterTriggerData.Trigger.CardMonsterPlayed, "Trigger_CardMonsterPlayed" },
      { CharacterTriggerData.Trigger.CardCorruptPlayed, "Trigger_CardCorruptPlayed" },
      { CharacterTriggerData.Trigger.CardExhausted, "Trigger_CardExhausted" },
      { CharacterTriggerData.Trigger.CorruptionAdded, "Trigger_CorruptionAdded" },
      { CharacterTriggerData.Trigger.OnArmorAdded, "Trigger_OnArmorAdded" },
      { CharacterTriggerData.Trigger.OnFoodSpawn, "Trigger_OnFoodSpawn" },
      { CharacterTriggerData.Trigger.EndTurnPreHandDiscard, "Trigger_EndTurnPreHandDiscard" },
      { CharacterTriggerData.Trigger.OnFeed, "Trigger_OnFeed" },
      { CharacterTriggerData.Trigger.OnEaten, "Trigger_OnEaten" },
      { CharacterTriggerData.Trigger.OnTurnBegin, "Trigger_OnTurnBegin" },
      { CharacterTriggerData.Trigger.OnBurnout, "Trigger_OnBurnout" },
      { CharacterTriggerData.Trigger.OnUnscaledSpawn, string.Empty },
      { CharacterTriggerData.Trigger.OnHatched, "Trigger_OnHatched" },
      { CharacterTriggerData.Trigger.PostAttemptedAscension, "Trigger_PostAttemptedAscension" },
      { CharacterTriggerData.Trigger.PostAttemptedDescension, "Trigger_PostAttemptedDescension" },
      { CharacterTriggerData.Trigger.OnEndOfCombat, "Trigger_OnEndOfCombat" },
      { CharacterTriggerData.Trigger.OnRemoveHatch, "Trigger_PostCombat" }
   };
   /// <summary>
   /// Triggers kept off the character display and its tooltips. OnSpawn is exempted again for
   /// notifications in ShouldShowTriggerNotifications.
   /// </summary>
   private static List<CharacterTriggerData.Trigger> TriggersHiddenInUI = new List<CharacterTriggerData.Trigger>
   {
      CharacterTriggerData.Trigger.OnSpawn,
      CharacterTriggerData.Trigger.OnUnscaledSpawn,
      CharacterTriggerData.Trigger.OnSpawnNotFromCard,
      CharacterTriggerData.Trigger.PostCombatHealing
   };
   [SerializeField] private CharacterTriggerData.Trigger trigger;
   [SerializeField, LocalizedTextKey(false)] private string descriptionKey;
   [TooltipAttribute("Used when this trigger fires in addition to the default violet trigger notification"), SerializeField, LocalizedTextKey(false)] private string additionalTextOnTriggerKey;
   [TooltipAttribute("Determines if hint text should be displayed in the character tooltip for this trigger"), SerializeField] private bool displayEffectHintText;
   [TooltipAttribute("The tooltip for this trigger will be hidden when enabled (tooltips for effects within this trigger will still display)"), SerializeField] private bool hideTriggerTooltip;
   [SerializeField] private List<CardEffectData> effects = new List<CardEffectData>();

   /// <summary>
   /// Constructor for building a trigger in code: it holds a single effect, while the keys stay
   /// null and the flags stay false.
   /// </summary>
   public CharacterTriggerData(CharacterTriggerData.Trigger trigger, CardEffectData effect)
   {
      this.trigger = trigger;
      effects = new List<CardEffectData> { effect };
   }

   public CharacterTriggerData.Trigger GetTrigger()
   {
      return trigger;
   }

   public List<CardEffectData> GetEffects()
   {
      return effects;
   }

   public string GetDescriptionKey()
   {
      return descriptionKey;
   }

   public string GetBonusTriggerKey()
   {
      return additionalTextOnTriggerKey;
   }

   public bool GetDisplayEffectHintText()
   {
      return displayEffectHintText;
   }

   public bool GetHideTriggerTooltip()
   {
      return hideTriggerTooltip;
   }

   public string GetKeywordText(bool inBold = false)
   {
      return GetKeywordText(trigger, inBold);
   }

   /// <summary>
   /// The reference check also returns true when both arguments are null. Otherwise two triggers
   /// match when they share the trigger type and their description keys localize to the same
   /// English text. The effect lists are not compared, so different effects with identical wording
   /// still match.
   /// </summary>
   public static bool Matches(CharacterTriggerData a, CharacterTriggerData b)
   {
      if ((object)a == (object)b)
      {
         return true;
      }
      if (a == null || b == null)
      {
         return false;
      }
      string descriptionA = LocalizationExtensions.LocalizeEnglish(a.GetDescriptionKey(), true, new CardEffectLocalizationContext(a, null, null, null));
      string descriptionB = LocalizationExtensions.LocalizeEnglish(b.GetDescriptionKey(), true, new CardEffectLocalizationContext(b, null, null, null));
      return a.trigger == b.trigger && descriptionA == descriptionB;
   }

   public static string GetKeywordText(CharacterTriggerData.Trigger trigger, bool inBold = false)
   {
      return GetTriggerText(trigger, inBold, "_CardText");
   }

   public string GetTooltipText(bool inBold = false)
   {
      return GetTooltipText(trigger, inBold);
   }

   public static string GetTooltipText(CharacterTriggerData.Trigger trigger, bool inBold = false)
   {
      return GetTriggerText(trigger, inBold, "_TooltipText");
   }

   /// <summary>
   /// Looks up the expression root, appends the suffix and localizes the result. For example,
   /// OnDeath with "_CardText" localizes "Trigger_OnDeath_CardText".
   /// </summary>
   private static string GetTriggerText(CharacterTriggerData.Trigger trigger, bool inBold, string keyPostfix)
   {
      string expression;
      // TryGetValue fails only for a value that is not a named member, such as an int cast to
      // Trigger, because every named member has a table entry.
      if (!TriggerToLocalizationExpression.TryGetValue(trigger, out expression))
      {
         Log.Error(LogGroups.Gameplay, "Missing localization expression to form localization key for trigger: " + trigger.ToString());
         return string.Empty;
      }
      if (string.IsNullOrEmpty(expression))
      {
         return string.Empty;
      }
      string text = LocalizationExtensions.Localize(expression + keyPostfix, null);
      if (inBold)
      {
         // Wraps the text in a rich-text bold tag for display.
         text = "<b>" + text + "</b>";
      }
      return text;
   }

   /// <summary>
   /// Both display predicates are currently the same check: true unless the trigger is in
   /// TriggersHiddenInUI.
   /// </summary>
   public static bool ShouldDisplayOnCharacter(CharacterTriggerData.Trigger trigger)
   {
      return !TriggersHiddenInUI.Contains(trigger);
   }

   public static bool ShouldDisplayOnCharacterTooltips(CharacterTriggerData.Trigger trigger)
   {
      return !TriggersHiddenInUI.Contains(trigger);
   }

   public static bool ShouldShowTriggerNotifications(CharacterTriggerData.Trigger trigger)
   {
      // OnSpawn is hidden on characters but still gets notifications; the other hidden triggers
      // (OnUnscaledSpawn, OnSpawnNotFromCard, PostCombatHealing) do not.
      return trigger == CharacterTriggerData.Trigger.OnSpawn || !TriggersHiddenInUI.Contains(trigger);
   }

   public static bool IsSpecialAbilityTrigger(CharacterTriggerData.Trigger trigger)
   {
      return trigger == CharacterTriggerData.Trigger.PostCombatHealing;
   }

   /// <summary>
   /// Appends to the caller's collection through every effect in list order; this method adds
   /// nothing itself.
   /// </summary>
   public void CollectReferencedCharacters(ICollection<CharacterData> collected)
   {
      foreach (CardEffectData effect in effects)
      {
         effect.CollectReferencedCharacters(collected);
      }
   }

   public string GetDebugName()
   {
      return string.Format("CharacterTriggerData-{0}", trigger);
   }

   public int GetNumEffects()
   {
      return effects.Count;
   }

   public ICardEffectDataOrState GetEffectDataOrState(int effectIdx)
   {
      // No bounds check here; an index outside 0 to GetNumEffects() - 1 makes the List indexer
      // throw ArgumentOutOfRangeException.
      return effects[effectIdx];
   }

   /// <summary>
   /// Triggers carry no traits, so the count is zero and GetCardTraitDataOrState returns null for
   /// any index.
   /// </summary>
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
      // Passes false as the last argument, where CharacterTriggerState passes true.
      return CardState.GetCardTextReplacementValue(this, relicManager, saveManager, characterContext, param, false);
   }

   public int? GetLocalizationParameterPluralAmount(string param, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext)
   {
      bool found;
      // The found flag is discarded, and the nullable value is returned as it comes back.
      return CardTextReplacements.GetCardTextReplacementIntegerValue(this, relicManager, saveManager, characterContext, param, out found);
   }

   public int GetCardPlayedCostStatModifier()
   {
      return 0;
   }
}
