/// <summary>
/// Supplies only the localized card text for this trait.
/// </summary>
public class CardTraitLevelMonsterState : CardTraitState
{
	public override string GetCardText()
	{
		return LocalizeTraitKey("CardTraitLevelMonsterState_CardText");
	}
}
