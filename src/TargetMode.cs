/// <summary>
/// Backed by a byte, so values must stay within 0 to 255; some numbers go unused.
/// </summary>
public enum TargetMode : byte
{
    // Targets cards or characters in current room.
    Room = 0,
    // Random cards or characters in current room.
    RandomInRoom = 1,
    // Front cards or characters in current room.
    FrontInRoom = 2,
    // Heal targets.
    RoomHealTargets = 4,
    // Target self (character)
    Self = 5,
    // Target last attacked character
    LastAttackedCharacter = 6,
    // Front characters with specified status
    FrontWithStatus = 7,
    // Target the tower
    Tower = 8,
    // Back characters in room
    BackInRoom = 11,
    // The character who was the target of the most recent drag & drop action.
    DropTargetCharacter = 12,
    DrawPile = 13,
    Discard = 14,
    Exhaust = 15,
    // Targets living characters in current room, with the lowest healthStat of the type.
    Weakest = 16,
    LastAttackerCharacter = 17,
    Hand = 18,
    LastDrawnCard = 19,
    LastFeederCharacter = 20,
    Pyre = 21,
    LastTargetedCharacters = 22,
    LastDamagedCharacters = 23,
    Eaten = 24,
    LastSpawnedMorsel = 25
}
