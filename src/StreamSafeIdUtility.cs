/*
 * Builds a display name and a color from a player ID. Only the last four digits of the ID are
 * used. A fixed localized name key is joined to those digits, and the result is title-cased with
 * spaces removed. Both methods reduce the ID the same way, so a given ID always yields the same
 * name and color.
 */
using System.Linq;
using UnityEngine;

public static class StreamSafeIdUtility
{
    public const string DefaultNameKey = "CharacterData_nameKey-9b70e1682adc70f9-820a10d9be65c1642a386039657dc7f6-v2";
    
    /// <summary>
    /// Keeps only digits and then the last four of them, so "ab12345" gives 2345. Null or
    /// digit-free IDs give 0.
    /// </summary>
    private static int GetModuloPlayerId(string playerId)
    {
        if (playerId != null)
        {
            playerId = new string(playerId.Where(c => char.IsDigit(c)).ToArray());
        }
        playerId = string.IsNullOrEmpty(playerId) ? "0" : playerId;

        if (playerId.Length > 4)
        {
            playerId = playerId.Substring(playerId.Length - 4, 4);
        }
        return System.Convert.ToInt32(playerId);
    }

    public static string GetStreamSafeName(string playerId)
    {
        int playerIdModulo = GetModuloPlayerId(playerId);

        // Formatting with "0000" pads short values, so 42 becomes "0042".
        string nameId = string.Format("TextFormat_SpacedItems".Localize(), DefaultNameKey.Localize(), playerIdModulo.ToString("0000"));

        nameId = LocalizationUtil.CurrentCulture.TextInfo.ToTitleCase(nameId);

        return nameId.Replace(" ", string.Empty);
    }

    public static Color GetColor(string playerId)
    {
        int playerIdModulo = GetModuloPlayerId(playerId);

        return CardArtGenerator.GetColorFromString($"{playerIdModulo}");
    }
}
