/*
 * Bucket set that takes lists of node data and pops nodes until all buckets are empty. CleanStates
 * resets its state.
 */
using System.Collections.Generic;

public interface IBucket<TData, TNode> where TData : class, IBucketNode<TNode>
{
	bool AllBucketsEmpty { get; }

	void AddBucketData(List<TData> bucketData);

	TNode Pop();

	void CleanStates();
}
