/*
 * Receives calls when a relic is added to a team's relic list and when one of its effects
 * triggers.
 */
using System.Collections.Generic;

public interface IRelicNotifications
{
    void RelicAddedNotification(List<RelicState> relics, RelicState newRelic, Team.Type team);
    void RelicTriggeredNotification(RelicState relic, IRelicEffect triggeredEffect);
}
