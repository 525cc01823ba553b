/// <summary>
/// Read-only flag that tells whether an object is archived.
/// </summary>
public interface IArchivable
{
	bool IsArchived { get; }
}
