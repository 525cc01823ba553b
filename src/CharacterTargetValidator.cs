/*
 * Builds the list of characters a card can target in a room, ordered left to right by world x, and
 * picks a default index in it for keyboard selection. It also highlights characters and decides
 * whether the spawn point under the cursor holds a valid target. GetTargetsFromRoom and
 * IsValidTarget both refill the shared characters buffer through
 * combatManager.GetTargetCharacters, so each call overwrites the last one's contents.
 * GetTargetsFromRoom returns the reused targets list itself, so a caller holding it sees it
 * cleared and refilled on the next call. While the base class's activeCard is null, the list comes
 * back empty and IsValidTarget returns false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class CharacterTargetValidator : TargetValidator
{
   /// <summary>
   /// Reused result list handed back to callers by GetTargetsFromRoom rather than a fresh copy.
   /// </summary>
   private List<TargetValidator.TargetWrapper> targets = new List<TargetValidator.TargetWrapper>();
   /// <summary>
   /// Scratch buffer filled by combatManager.GetTargetCharacters; its contents are only meaningful
   /// until the next call that clears it.
   /// </summary>
   private List<CharacterState> characters = new List<CharacterState>();

   public CharacterTargetValidator(CardSelectionBehaviour selectionBehaviour) : base(selectionBehaviour)
   {
   }

   public override List<TargetValidator.TargetWrapper> GetTargetsFromRoom(RoomState room, CombatManager combatManager, RoomTargetingUI targetingUI)
   {
      // Cleared before the null checks, so a call with no active card or no room returns an empty
      // list instead of the previous call's targets.
      targets.Clear();
      if (activeCard != null && room != null)
      {
         characters.Clear();
         combatManager.GetTargetCharacters(characters, activeCard, room);
         foreach (CharacterState character in characters)
         {
            TargetValidator.TargetWrapper wrapper = new TargetValidator.TargetWrapper();
            wrapper.SetParamCharacterState(character);
            targets.Add(wrapper);
         }
         // Ascending by world x, so index 0 is the leftmost character; for example x values 3, -2,
         // 1 end up ordered -2, 1, 3.
         targets.Sort((TargetValidator.TargetWrapper targetA, TargetValidator.TargetWrapper targetB) =>
         {
            Vector3 positionA = targetA.GetTargetWorldPosition();
            return positionA.x.CompareTo(targetB.GetTargetWorldPosition().x);
         });
      }
      return targets;
   }

   public override int GetKeyboardDefaultTargetIndex(List<TargetValidator.TargetWrapper> targets)
   {
      // Counts the entries before the first Heroes-team character; this assumes every non-hero
      // entry comes before every hero. Example: [M, M, H, H, H] gives heroStartIndex 2, so
      // FrontEnemy picks 2, BackEnemy 4, BackFriendly 0 and FrontFriendly 1.
      int heroStartIndex = 0;
      foreach (TargetValidator.TargetWrapper target in targets)
      {
         if (target.GetParamCharacterState().GetTeamType() == Team.Type.Heroes)
         {
            break;
         }
         heroStartIndex++;
      }

      bool hasFriendly = heroStartIndex > 0;
      bool hasEnemy = heroStartIndex < targets.Count;
      // Both flags are false only when the list is empty, because heroStartIndex is then 0 and
      // equal to the count.
      if (!hasFriendly && !hasEnemy)
      {
         return -1;
      }

      // Each choice falls back to the nearest end of the other side when its own side is empty.
      // For example, with [M, M, M], heroStartIndex is 3 and FrontEnemy returns 2.
      switch (activeCard.GetInitialKeyboardTarget())
      {
         case CardInitialKeyboardTarget.FrontEnemy:
            return hasEnemy ? heroStartIndex : heroStartIndex - 1;
         case CardInitialKeyboardTarget.BackFriendly:
            return hasFriendly ? 0 : heroStartIndex;
         case CardInitialKeyboardTarget.BackEnemy:
            return hasEnemy ? targets.Count - 1 : heroStartIndex - 1;
         case CardInitialKeyboardTarget.FrontFriendly:
         default:
            return hasFriendly ? heroStartIndex - 1 : heroStartIndex;
      }
   }

   public override void HighlightDropTarget(RoomTargetingUI targetingUI, SelectionStyle highlightColor, SpawnPointUI spawnPointUITarget, RoomState selectedRoom)
   {
      // Highlights only the character standing at the spawn point being dropped on; an empty spawn
      // point or a missing UI leaves nothing highlighted.
      if (spawnPointUITarget != null && spawnPointUITarget.GetParentSpawnPoint() != null)
      {
         CharacterState character = spawnPointUITarget.GetParentSpawnPoint().GetCharacterState();
         if (character != null)
         {
            CharacterUI characterUI = character.GetCharacterUI();
            if (characterUI != null)
            {
               characterUI.SetHighlightVisible(true, highlightColor);
            }
         }
      }
   }

   public override void HighlightPossibleTargets(RoomTargetingUI targetingUI, SelectionStyle highlightColor, List<TargetValidator.TargetWrapper> spawnPointTargets, RoomState selectedRoom)
   {
      // Without a list or a room, nothing is highlighted. Entries whose character or character UI
      // is null are skipped.
      if (spawnPointTargets == null || selectedRoom == null)
      {
         return;
      }
      foreach (TargetValidator.TargetWrapper target in spawnPointTargets)
      {
         CharacterState character = target.GetParamCharacterState();
         if (character != null && character.GetCharacterUI() != null)
         {
            character.GetCharacterUI().SetHighlightVisible(true, highlightColor);
         }
      }
   }

   public override bool IsValidTarget(CombatManager combatManager, MonsterManager monsterManager, RoomState selectedRoom, SpawnPointUI selectedSpawnPointUI, bool roomInFocus, Func<CharacterState, bool> characterValidator = null)
   {
      if (activeCard == null || selectedSpawnPointUI == null || selectedRoom == null || !selectedRoom.IsRoomEnabled())
      {
         return false;
      }
      SpawnPoint spawnPoint = selectedSpawnPointUI.GetParentSpawnPoint();
      if (spawnPoint == null)
      {
         return false;
      }
      // Team types are combined as bit flags, so a card whose targeted team includes both Heroes
      // and Monsters accepts a spawn point on either side.
      Team.Type targetedTeam = activeCard.GetTargetedTeamType();
      bool teamMatches = ((targetedTeam & Team.Type.Heroes) != 0 && selectedRoom.IsHeroPoint(spawnPoint)) || ((targetedTeam & Team.Type.Monsters) != 0 && selectedRoom.IsMonsterPoint(spawnPoint));
      bool isSpawnerCard = IsSpawnerCard();
      characters.Clear();
      // The targetable set is recomputed on every call, so a character only counts if
      // GetTargetCharacters returns it for this card and room right now.
      combatManager.GetTargetCharacters(characters, activeCard, selectedRoom);
      CharacterState character = spawnPoint.GetCharacterState();
      bool isTargetable = character != null && characters.Contains(character) && !character.IsPyreHeart();
      // A null validator counts as a pass. When the spawn point is empty, the validator is called
      // with a null character, but the result is false anyway because isTargetable is false.
      bool passesValidator = characterValidator != null ? characterValidator(character) : true;
      return !isSpawnerCard && teamMatches && isTargetable && passesValidator;
   }
}
