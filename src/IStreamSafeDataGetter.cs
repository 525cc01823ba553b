using JetBrains.Annotations;

using LansaLix;


using UnityEngine;

/// <summary>A class to get player name and color, for games with streamer mode. Intended for randomized names for games that do support streamer mode.</summary>
public interface IStreamSafeDataGetter
{
    /// <summary>
    /// isStreamerMode chooses between the real name and a stream-safe name.
    /// </summary>
    string GetPlayerName(bool isStreamerMode);
    Color GetPlayerColor();
}
