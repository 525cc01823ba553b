/// <summary>
/// Loads from file using game data and the save manager, returning a bool. The subtype also sets
/// its ID from data.
/// </summary>
public interface IFromFileLoadable
{
	bool LoadFromFile(AllGameData allGameData, SaveManager saveManager);
}
public interface IGrantableDataFromFileLoadable : IFromFileLoadable
{
	void SetIdFromData();
}
