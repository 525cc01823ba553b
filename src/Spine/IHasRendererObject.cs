namespace Spine {
	/// <summary>An interface for objects that can have a reference to a renderer object, such as
	/// an image or atlas region.</summary>
	public interface IHasRendererObject {
		/// <summary>A reference to a renderer object, such as an image or atlas region.</summary>
		object RendererObject { get; set; }
	}
}
