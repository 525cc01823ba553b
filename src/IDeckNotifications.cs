/*
 * Receives the deck list and a visible count whenever the deck changes.
 */
using System.Collections.Generic;

public interface IDeckNotifications
{
	void DeckChangedNotification(List<CardState> deck, int visibleDeckCount);
}
