/// <summary>
/// Kinds of target highlight: spawn area, character, room, unselected, or viewing characters.
/// </summary>
public enum TargetHighlightType
{
    MonsterSpawnArea,
    Character,
    Room,
    Unselected,
    ViewCharacters
}
