// Stand-in for the ExtendedTMPro plugin (ExtendedTMPro): ExtendedTextMeshProUGUI, a TextMeshProUGUI
// with the plugin's extras; the game uses it as a TextMeshProUGUI and refreshes its curved text.
using TMPro;

namespace ExtendedTMPro
{
    public class ExtendedTextMeshProUGUI : TextMeshProUGUI
    {
        public void RefreshCurvedText() { } // Re-bends the rendered glyphs along the curve; no rendering here, so nothing to redo.
    }
}
