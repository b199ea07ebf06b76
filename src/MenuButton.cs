using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One entry of an overlay's menu: an icon, a title and a highlight shown while it is chosen.
/// </summary>
public class MenuButton : MonoBehaviour
{
    public GameObject Highlight;
    public Image Icon;
    public TextMeshProUGUI Title;
}
