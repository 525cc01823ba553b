/// <summary>
/// Localization keys of the save and preferences code; each constant's value is its own name, the
/// term in the language source.
/// </summary>
public static class Loctable
{
    public const string SaveManager_SaveErrorText = nameof(SaveManager_SaveErrorText);
}
