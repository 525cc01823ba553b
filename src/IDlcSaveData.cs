/// <summary>
/// Marks the per-run save data a DLC keeps inside SaveData, so SaveData.GetDlcSaveData can hand
/// it out by DLC and type.
/// </summary>
public interface IDlcSaveData
{
}
