/*
 * Trait that only supplies localized card text and changes no behavior.
 */
using LansaLix.Loading;
using UnityEngine;

public sealed class CardTraitUnpurgable : CardTraitState
{
	public override string GetCardText()
	{
		return LocalizeTraitKey("CardTraitUnpurgable_CardText");
	}
}
