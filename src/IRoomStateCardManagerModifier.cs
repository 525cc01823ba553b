/*
 * Called for each card drawn or discarded; it does not extend IRoomStateModifier.
 */
using UnityEngine;

public interface IRoomStateCardManagerModifier
{
    void CardDrawn(CardState cardState);
    void CardDiscarded(CardState cardState);
}
