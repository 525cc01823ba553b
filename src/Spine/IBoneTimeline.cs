namespace Spine {
	/// <summary>
	/// Bones are referenced by index, so changing bone order changes which bone is affected.
	/// </summary>
	public interface IBoneTimeline {
		/// <summary>The index of the bone in <see cref="Skeleton.Bones"/> that will be changed.</summary>
		int BoneIndex { get; }
	}
}
