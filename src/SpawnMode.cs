/// <summary>
/// Spawn slot choices with explicit values: FrontSlot 0, BackSlot 1, SelectedSlot 3.
/// </summary>
public enum SpawnMode
{
    BackSlot = 1,
    FrontSlot = 0,
    SelectedSlot = 3
}
