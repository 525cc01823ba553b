/*
 * Builds placeholder card art from a card's name: a background color taken from the name's MD5
 * hash and a title made of its uppercase initials.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class CardArtGenerator : MonoBehaviour
{
	[SerializeField] private Image background = null;
	[SerializeField] private TMP_Text title = null;

	public void GenerateArt(CardData forCardData)
	{
		var cardName = forCardData.GetName();
		background.color = GetColorFromString(cardName);

		// Matches each word's first character and every capital letter, so "FireBall storm" gives
		// "FBS".
		var pattern = @"((?<=^|\s)(\w{1})|([A-Z]))";
		var output = string.Join(string.Empty, Regex.Matches(cardName, pattern).OfType<Match>().Select(x => x.Value.ToUpperInvariant()));
		title.SetTextSafe(output, allowNullOrEmpty: true);
	}

	public static Color GetColorFromString(string name)
	{
		var hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(name));
		// The first three hash bytes become red, green and blue divided by 255, so the same name
		// always gets the same color, and alpha stays 1.
		return new Color((float)hash[0] / 255, (float)hash[1] / 255, (float)hash[2] / 255);
	}
}
