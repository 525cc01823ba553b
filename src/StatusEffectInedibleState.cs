/// <summary>
/// Declares the status effect with id inedible, which adds no behaviour of its own.
/// </summary>
public sealed class StatusEffectInedibleState : StatusEffectState {
		public const string StatusId = "inedible";
	}
