/*
 * Spine constraint that is updatable and has an Order value.
 */
namespace Spine {
	public interface IConstraint : IUpdatable {
		int Order { get; }
	}
}
