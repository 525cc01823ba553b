/// <summary>
/// State of one bucket, set up from a single data item and popped until it is empty.
/// </summary>
public interface IBucketState<TData, TNode> where TData : class, IBucketNode<TNode>
{
	bool IsEmpty { get; }

	void Setup(TData bucketData);

	TNode Pop();
}
