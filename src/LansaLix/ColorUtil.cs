using UnityEngine;

public static class ColorUtil
{
    /// <summary>
    /// The same colour with the given alpha.
    /// </summary>
    public static Color SetAlpha(this Color color, float alpha)
    {
        return new Color(color.r, color.g, color.b, alpha);
    }

    /// <summary>
    /// True when every channel is equal as far as Mathf.Approximately tells.
    /// </summary>
    public static bool Approximately(Color a, Color b)
    {
        return Mathf.Approximately(a.r, b.r)
            && Mathf.Approximately(a.g, b.g)
            && Mathf.Approximately(a.b, b.b)
            && Mathf.Approximately(a.a, b.a);
    }
}
