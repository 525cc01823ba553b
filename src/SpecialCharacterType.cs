/// <summary>
/// Special character categories with explicit values 0 to 2, where None is 0.
/// </summary>
public enum SpecialCharacterType
{
    None = 0,
    HarderOuterTrainBossCharacter = 1,
    TreasureAndTraitorCharacters = 2
}
