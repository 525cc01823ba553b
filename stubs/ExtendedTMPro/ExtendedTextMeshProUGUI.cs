// Stand-in for the ExtendedTMPro plugin (ExtendedTMPro): ExtendedTextMeshProUGUI, a TextMeshProUGUI
// with the plugin's extras; the game uses it only as a TextMeshProUGUI.
using TMPro;

namespace ExtendedTMPro
{
    public class ExtendedTextMeshProUGUI : TextMeshProUGUI
    {
    }
}
