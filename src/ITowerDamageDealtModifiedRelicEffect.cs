/// <summary>
/// Takes damage dealt and returns a modified value; the target character is optional.
/// </summary>
public interface ITowerDamageDealtModifiedRelicEffect : IRelicEffect
{
    int ApplyModifiedDamageDealt(int previousDamage, RelicEffectParams relicEffectParams, bool notifyTriggered, CharacterState targetCharacter = null);
}
