/// <summary>
/// Builds a localization key from the game speed's enum member name and returns its localized text.
/// </summary>
public static class GameSpeedHelpers
{
    public static string GetLocKey(this SaveManager.GameSpeed gameSpeed)
    {
        return "GameSpeed_" + gameSpeed.ToString();
    }

    public static string ToString(this SaveManager.GameSpeed gameSpeed)
    {
        return gameSpeed.GetLocKey().Localize();
    }
}
