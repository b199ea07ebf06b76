/*
 * Holds references to a reward's text, resource icon, mini card and layout group.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestRewardText : MonoBehaviour
{
	public TextMeshProUGUI Text;
	public Image ResourceImage;
    public PlayableCard PlayableCardMini;

    public HorizontalLayoutGroup LayoutGroup;
}
