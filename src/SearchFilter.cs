/*
 * Matches cards whose title, type text or card text contains the search string as literal text,
 * ignoring case.
 */
using System.Text.RegularExpressions;

public sealed class SearchFilter : Filter
{
	public override bool appliesToUndiscoveredCards => false;

	public string searchString { get; set; }

	public override bool FilterCard(CardState card, SaveManager saveManager)
	{
		if (string.IsNullOrEmpty(searchString))
		{
			// A null or empty search matches no card.
			return false;
		}
		// Escaping makes regex characters in the user's input match literally; the regex is
		// rebuilt on each call.
		Regex regex = new Regex(Regex.Escape(searchString), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		if (regex.IsMatch(card.GetTitle()))
		{
			return true;
		}
		card.GetCardTypeCardText(out var cardTypeText);
		if (regex.IsMatch(cardTypeText))
		{
			return true;
		}
		string cardText = card.GetCardText(cardStatistics: null);
		return regex.IsMatch(cardText);
	}

	public override string ToString()
	{
		return "Search:" + searchString;
	}
}
