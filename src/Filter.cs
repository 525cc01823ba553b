/// <summary>
/// Base for compendium card filters: a per-card test, plus a flag for undiscovered cards.
/// </summary>
public abstract class Filter
{
	public abstract bool appliesToUndiscoveredCards { get; }

	public abstract bool FilterCard(CardState card, SaveManager saveManager);
}
