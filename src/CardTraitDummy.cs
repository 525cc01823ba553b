/*
 * A concrete CardTraitState that keeps every default behaviour.
 */
using UnityEngine;

public class CardTraitDummy : CardTraitState
{
}
