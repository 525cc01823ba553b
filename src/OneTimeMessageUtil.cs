/// <summary>
/// Localizes a message by its enum name: a member named Intro uses key FTUE_Intro.
/// </summary>
public static class OneTimeMessageUtil
{
    private static string messageKeyFormat = "FTUE_{0}";

    public static string GetLocalizedText(this OneTimeMessage message) =>
        LocalizationExtensions.Localize(string.Format(messageKeyFormat, message.ToString()));
}
