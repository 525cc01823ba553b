/// <summary>
/// Single method that returns an object's ID string.
/// </summary>
public interface IDataID
{
	string GetID();
}
