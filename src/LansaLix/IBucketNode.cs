/// <summary>
/// Marks authored bucket data whose draws yield values of type T, so bucket and bucket-state types
/// can be tied to the data they are set up from.
/// </summary>
public interface IBucketNode<T>
{
}
