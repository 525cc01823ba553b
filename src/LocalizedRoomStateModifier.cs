/// <summary>
/// Wraps a room state modifier to answer localization parameters for one character. Parameter
/// values come from the wrapped modifier first, with a local fallback, while plural amounts are
/// passed straight through unchanged.
/// </summary>
public class LocalizedRoomStateModifier : ILocalizationParameterContext
{
    private IRoomStateModifier roomStateModifier;
    private CharacterState characterState;

    public LocalizedRoomStateModifier(IRoomStateModifier setRoomStateModifier, CharacterState setCharacterState)
    {
        roomStateModifier = setRoomStateModifier;
        characterState = setCharacterState;
    }

    public string GetLocalizationParameterValue(string param)
    {
        string roomStateParamValue =roomStateModifier.GetLocalizationParameterValue(param);
        // A null from the modifier means it has no value, so the fallback is tried. Only
        // "dynamicint" gets a value there, computed for the stored character, and any other
        // parameter stays null.
        if (roomStateParamValue == null)
        {
            return ProcessParameterValue(param);
        }

        return roomStateParamValue;
    }

    public int? GetLocalizationParameterPluralAmount(string param)
    {
        return roomStateModifier.GetLocalizationParameterPluralAmount(param);
    }

    private string ProcessParameterValue(string param)
    {
        switch (param)
        {
            case "dynamicint":
                var dynamicInt = roomStateModifier.GetDynamicInt(characterState);
                return dynamicInt.ToString();
        }

        return null;
    }
}
