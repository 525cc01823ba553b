/*
 * HUD counter for cards. It takes its count from the visible deck size sent with each deck-change
 * notification and does not use the deck list itself.
 */
using System.Collections.Generic;
using LansaLix;

public class DeckCountUI : HudCountUI, IGameUISubComponent, IDeckNotifications
{
    public override RewardType rewardType => RewardType.Card;

    public void DeckChangedNotification(List<CardState> deck, int visibleDeckCount)
    {
        trueCount = visibleDeckCount;
        Refresh();
    }
}
