/*
 * Shared relic parameters plus the list of GrantableRewardData given after a battle.
 */
using System.Collections.Generic;

public sealed class PostBattleRewardRelicEffectParams : RelicEffectParams
{
	public List<GrantableRewardData> rewards;

	public PostBattleRewardRelicEffectParams(RelicEffectParams relicParams)
		: base(relicParams)
	{
	}
}
