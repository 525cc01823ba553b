// Stand-in for the TextMesh Pro package (TMPro): the font style flags and text alignment options of a TMP text.
using System;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0x0,
        Bold = 0x1,
        Italic = 0x2,
        Underline = 0x4,
        LowerCase = 0x8,
        UpperCase = 0x10,
        SmallCaps = 0x20,
        Strikethrough = 0x40,
        Superscript = 0x80,
        Subscript = 0x100,
        Highlight = 0x200
    }

    /// <summary>Horizontal part in the low bits, vertical part in the high bits, as in TMP.</summary>
    public enum TextAlignmentOptions
    {
        TopLeft = 0x101,
        Top = 0x102,
        TopRight = 0x104,
        TopJustified = 0x108,
        Left = 0x201,
        Center = 0x202,
        Right = 0x204,
        Justified = 0x208,
        BottomLeft = 0x401,
        Bottom = 0x402,
        BottomRight = 0x404,
        BottomJustified = 0x408,
        BaselineLeft = 0x801,
        Baseline = 0x802,
        BaselineRight = 0x804,
        MidlineLeft = 0x1001,
        Midline = 0x1002,
        MidlineRight = 0x1004,
        CaplineLeft = 0x2001,
        Capline = 0x2002,
        CaplineRight = 0x2004
    }
}
