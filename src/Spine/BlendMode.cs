namespace Spine {
	/// <summary>Controls the blend mode of a slot.</summary>
	public enum BlendMode {
		/// <summary>
		/// Normal is 0, so an unset slot blend mode is Normal.
		/// </summary>
		Normal,
		Additive,
		Multiply,
		Screen
	}
}
