/// <summary>
/// Mastery frame styles numbered 0 to 7, with None at -1.
/// </summary>
public enum MasteryFrameType
{
    None = -1,
    Default = 0,
    PyreRoom = 1,
    Crystal = 2,
    Angels = 3,
    Stone = 4,
    Wurmkin = 5,
    StainedGlass = 6,
    Remnant = 7
}
