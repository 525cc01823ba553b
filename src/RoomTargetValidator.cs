/*
 * Works out room-wide targets for the active card and drives their highlights. GetTargetsFromRoom
 * rebuilds three reused lists: the target wrappers, the characters the combat manager reports for
 * the card and room, and those characters' spawn-point UIs. HighlightDropTarget and
 * IsCharacterPossibleTarget then read the character list it left behind, so it should run first
 * for fresh results. IsValidTarget does not touch the lists; it decides from the card, the room
 * and the selected spawn point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class RoomTargetValidator : TargetValidator
{
    /// <summary>
    /// These lists are reused across calls, and callers get the same instances rather than copies.
    /// </summary>
    List<TargetWrapper> targets = new List<TargetWrapper>();
    List<CharacterState> characters = new List<CharacterState>();
    List<SpawnPointUI> characterSpawnPointUIs = new List<SpawnPointUI>();

    public bool IsCharacterPossibleTarget(CharacterState character)
    {
        return characters.Contains(character);
    }

    /// <inheritdoc />
    public RoomTargetValidator(CardSelectionBehaviour selectionBehaviour) : base(selectionBehaviour)
    {
    }

    /// <summary>
    /// Returns the live list, so its contents change on the next GetTargetsFromRoom call.
    /// </summary>
    public List<SpawnPointUI> GetCharacterSpawnPointUIs()
    {
        return characterSpawnPointUIs;
    }

    /// <inheritdoc />
    public override List<TargetWrapper> GetTargetsFromRoom(RoomState room, CombatManager combatManager, RoomTargetingUI targetingUI)
    {
        // Clearing before the null-card check means a call with no active card leaves both lists
        // empty.
        targets.Clear();
        characterSpawnPointUIs.Clear();
        if (activeCard == null)
        {
            return targets;
        }

        // The room highlight particle system is the only target added, so the result is empty when
        // no highlight exists.
        if (targetingUI != null && targetingUI.GetRoomHighlight() != null)
        {
            var roomHighlightTarget = new TargetWrapper();
            roomHighlightTarget.SetParamTargetingFX(targetingUI.GetRoomHighlight());
            targets.Add(roomHighlightTarget);
        }

        if (room != null)
        {
            characters.Clear();
            combatManager.GetTargetCharacters(characters, activeCard, room);
            // If any effect uses RandomInRoom, for example effects [Room, RandomInRoom], the
            // character list is emptied so no single character gets highlighted.
            bool roomHasRandomSpawn = false;
            foreach (var cardEffect in activeCard.GetEffectStates())
            {
                roomHasRandomSpawn |= cardEffect.GetTargetMode() == TargetMode.RandomInRoom;
            }

            if (!roomHasRandomSpawn)
            {
                foreach (CharacterState character in characters)
                {
                    // Entries are added in the same order as characters, so index i here matches
                    // character i.
                    SpawnPointUI spawnPointUI = room.GetSpawnPointUIFromSpawnPoint(character.GetSpawnPoint(false));
                    characterSpawnPointUIs.Add(spawnPointUI);
                }
            }
            else
            {
                characters.Clear();
            }
        }

        return targets;
    }

    /// <inheritdoc />
    public override void HighlightDropTarget(RoomTargetingUI targetingUI, SelectionStyle highlightColor, SpawnPointUI spawnPointUITarget, RoomState selectedRoom)
    {
        targetingUI.ShowRoomHighlight(highlightColor.TargetType);
        // Highlights the characters kept by the last GetTargetsFromRoom call.
        foreach (CharacterState character in characters)
        {
            character.GetCharacterUI().SetHighlightVisible(true, highlightColor);
        }
    }

    /// <inheritdoc />
    public override void HighlightPossibleTargets(RoomTargetingUI targetingUI, SelectionStyle highlightColor, List<TargetWrapper> spawnPointTargets, RoomState selectedRoom)
    {
        // Possible targets are shown the same way as a drop target.
        HighlightDropTarget(
            targetingUI,
            highlightColor,
            null,
            selectedRoom);
    }

    /// <inheritdoc />
    public override bool IsValidTarget(CombatManager combatManager, MonsterManager monsterManager, RoomState selectedRoom, SpawnPointUI selectedSpawnPointUI, bool roomInFocus, Func<CharacterState, bool> characterValidator = null)
    {
        if (activeCard == null || selectedRoom == null || !selectedRoom.IsRoomEnabled())
        {
            return false;
        }

        // A targetless card already out of the hand counts as valid whatever the room focus.
        if (activeCard.GetTargetless() && selectionBehaviour.IsCardOutOfHand(false))
        {
            return true;
        }

        bool isSpawnerCard = IsSpawnerCard();
        bool dropTargetRoom = TargetHelper.IsCardDropTargetRoom(activeCard);

        var parentSpawnPoint = selectedSpawnPointUI?.GetParentSpawnPoint();
        if (parentSpawnPoint != null)
        {
            // A selected spawn point overrides roomInFocus; a missing owner room gives -1, which
            // matches only if the selected room's index is also -1.
            roomInFocus = (parentSpawnPoint.GetRoomOwner()?.GetRoomIndex() ?? -1) == selectedRoom.GetRoomIndex();
        }

        return roomInFocus &&
            dropTargetRoom &&
            !isSpawnerCard;
    }
}
