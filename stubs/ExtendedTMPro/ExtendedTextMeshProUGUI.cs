// Stand-in for ExtendedTMPro's ExtendedTextMeshProUGUI: a UI TextMeshPro text, used by the game as
// a plain TextMeshProUGUI.
using TMPro;

namespace ExtendedTMPro
{
    /// <summary>
    /// A TextMeshProUGUI text component.
    /// </summary>
    public class ExtendedTextMeshProUGUI : TextMeshProUGUI
    {
    }
}
