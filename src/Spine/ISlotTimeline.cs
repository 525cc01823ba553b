namespace Spine {
	/// <summary>
	/// The slot is referenced by index, so it depends on the skeleton's slot order.
	/// </summary>
	public interface ISlotTimeline {
		/** Index of the slot in {@link Skeleton#getSlots()} that will be changed when this timeline is applied. */
		int SlotIndex { get; }
	}
}
