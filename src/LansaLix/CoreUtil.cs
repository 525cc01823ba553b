using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using LansaLix;
using UnityEngine;

/// <summary>
/// Small helpers used all over the game: coroutine waits, range checks, random picks,
/// compression and the clipboard.
/// </summary>
public static class CoreUtil
{
    /// <summary>
    /// Told the length of every wait made through WaitForSecondsOrBreak, e.g. by a timing display.
    /// </summary>
    public static event Action<float> WaitForSecondsListener;

    /// <summary>
    /// What was last copied with CopyToClipboard.
    /// </summary>
    public static string ClipboardText { get; private set; } = string.Empty;

    /// <summary>
    /// A wait to yield from a coroutine: WaitForSeconds for a positive time, otherwise a
    /// BreakZeroFrame, so a zero-length wait does not cost a frame under a CoroutineController.
    /// </summary>
    public static object WaitForSecondsOrBreak(this float seconds)
    {
        WaitForSecondsListener?.Invoke(seconds);
        if (seconds > 0f)
        {
            return new WaitForSeconds(seconds);
        }
        return new BreakZeroFrame();
    }

    /// <summary>
    /// True when min &lt;= value &lt;= max.
    /// </summary>
    public static bool INRANGE(this int value, int min, int max)
    {
        return value >= min && value <= max;
    }

    /// <summary>
    /// True when min &lt;= value &lt;= max.
    /// </summary>
    public static bool INRANGE(this float value, float min, float max)
    {
        return value >= min && value <= max;
    }

    public static int Clamp(this int value, int min, int max)
    {
        if (value < min)
        {
            return min;
        }
        if (value > max)
        {
            return max;
        }
        return value;
    }

    /// <summary>
    /// A random element drawn from the given random stream, or default when the collection is
    /// null or empty (no number is drawn then).
    /// </summary>
    public static T RandomElement<T>(this IEnumerable<T> source, RngId rngId)
    {
        if (source == null)
        {
            return default(T);
        }
        IList<T> list = source as IList<T> ?? new List<T>(source);
        if (list.Count == 0)
        {
            return default(T);
        }
        return list[RandomManager.Range(0, list.Count, rngId)];
    }

    /// <summary>
    /// True when any component differs by more than Mathf.Approximately allows.
    /// </summary>
    public static bool DidChange(Vector4 previous, Vector4 current)
    {
        return !Mathf.Approximately(previous.x, current.x)
            || !Mathf.Approximately(previous.y, current.y)
            || !Mathf.Approximately(previous.z, current.z)
            || !Mathf.Approximately(previous.w, current.w);
    }

    /// <summary>
    /// GZip-compresses the bytes; DecompressBytes reverses it.
    /// </summary>
    public static byte[] CompressBytes(byte[] bytes)
    {
        using (var output = new MemoryStream())
        {
            using (var gzip = new GZipStream(output, CompressionLevel.Optimal, true))
            {
                gzip.Write(bytes, 0, bytes.Length);
            }
            return output.ToArray();
        }
    }

    public static byte[] DecompressBytes(byte[] bytes)
    {
        using (var input = new MemoryStream(bytes))
        using (var gzip = new GZipStream(input, CompressionMode.Decompress))
        using (var output = new MemoryStream())
        {
            gzip.CopyTo(output);
            return output.ToArray();
        }
    }

    public static void CopyToClipboard(string text)
    {
        ClipboardText = text ?? string.Empty;
    }
}
