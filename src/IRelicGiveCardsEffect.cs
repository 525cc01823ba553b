/*
 * Relic effect that lists every CardData it could possibly give.
 */
using UnityEngine;
using System.Collections.Generic;

public interface IRelicGiveCardsEffect : IRelicEffect
{
    List<CardData> GetAllPossibleCardsGivenByRelic();
}
