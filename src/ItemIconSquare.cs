/*
 * Styles one square item icon. Setup takes a socket state with optional card, UX and count data,
 * resets the shared overlays, picks an icon sprite, then sets the border and label colors and
 * count texts for that state. The icon comes from the card UX when one is given; otherwise the
 * name is treated as a resource key. Setup sets only what each state touches, so a color a state
 * leaves alone keeps its value from the previous call.
 */
using EVVONEX;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ItemIconSquare : MonoBehaviour
{
    public Image PlusImage;
    public Image ItemImage;
    public Text SocketTypeLabel;
    public Image BorderImage;
    public Image FadeImage;
    public Text ItemCounts;
    public Text QuantityLabel;
    public Image InUseImage;
    public Text CraftableText;
    public GameObject MaterialBackground;
    public RectTransform LevelPanel;
    public Text Level;
    public TextMeshProUGUI RewardCount;
    public RectTransform StarsPanel;
    public Image[] StarsOn;
    public Image[] StarsOff;

    public Color SocketedColor;
    public Color InformationalColor;
    public Color BlankColor;
    public Color SocketableReadyColor;
    public Color SocketableMissingColor;
    public Color LockedColor;
    public Color FadeColor;

    [HideInInspector] public RTSCardInstanceData CardData;
    public ProtoCardUX cardUX;

    /// <summary>
    /// The defaults let callers pass only a state and a resource name; with no protoCardUX the name
    /// must be gold, wood, gems or a ProtoResource key. The object is activated first so the blank
    /// state can turn it off again.
    /// </summary>
    public void Setup(SocketStates state, ProtoCardUX protoCardUX = null, string name = "", RTSCardInstanceData cardData = null, int needCount = 1, int haveCount = 0, bool isUnit = false)
    {
        CardData = cardData;
        cardUX = protoCardUX;
        gameObject.SetActive(true);

        // These overlays are switched back on only by some states, so they are reset here to keep
        // a reused square from showing them from an earlier call.
        PlusImage.gameObject.SetActive(false);
        ItemCounts.gameObject.SetActive(false);
        QuantityLabel.gameObject.SetActive(false);
        InUseImage.gameObject.SetActive(false);

        // The material background shows for non-units that have no card, or whose proto has tag
        // bit 3 set.
        if ((cardData == null || cardData.Proto.TagBits[3]) && !isUnit)
        {
            MaterialBackground.SetActive(true);
        }
        else
        {
            MaterialBackground.SetActive(false);
        }

        bool isCard = cardData != null;
        LevelPanel.gameObject.SetActive(false);
        StarsPanel.gameObject.SetActive(isCard);
        ItemCounts.gameObject.SetActive(false);
        CraftableText.color = Color.grey;
        if (isCard)
        {
            Level.text = cardData.Stars.ToString();
            // StarsOff is indexed with the same i, so it must be at least as long as StarsOn; a
            // 2-star card turns on StarsOn[0] and StarsOn[1] and the StarsOff entries from index 2
            // up.
            for (int i = 0; i < StarsOn.Length; ++i)
            {
                bool s = i < cardData.Stars;
                StarsOn[i].gameObject.SetActive(s);
                StarsOff[i].gameObject.SetActive(!s);
            }
        }

        Sprite sprite = protoCardUX != null ? UIManager.GetUISpriteByName(protoCardUX.Icon) : null;
        if (protoCardUX == null)
        {
            switch (name)
            {
                case "gold":
                    sprite = UIManager.GetSpriteForResource(RTSResource.gold);
                    break;
                case "wood":
                    sprite = UIManager.GetSpriteForResource(RTSResource.wood);
                    break;
                case "gems":
                    sprite = UIManager.GetSpriteForResource(RTSResource.gems);
                    break;
                default:
                    sprite = UIManager.GetSpriteForResource(RTSData.LoadedData.GetProtoObject<ProtoResource>(name, false).ResourceType);
                    break;
            }
            // Resource icons carry no caption, so the name is cleared and the label set below ends
            // up empty.
            name = string.Empty;
        }

        ItemImage.gameObject.SetActive(sprite != null);
        SocketTypeLabel.gameObject.SetActive(sprite == null);
        if (sprite != null)
        {
            ItemImage.sprite = sprite;
        }

        // Spaces become line breaks so a multi-word name stacks inside the square; the label is
        // only visible when no sprite was found.
        SocketTypeLabel.text = name.Replace(' ', '\n');

        switch (state)
        {
            case SocketStates.blank:
                // Undoes the SetActive(true) at the top, so a blank slot is hidden while its
                // fields are still updated.
                gameObject.SetActive(false);
                break;
            case SocketStates.informational:
                if (!isCard && !isUnit)
                {
                    ItemCounts.gameObject.SetActive(true);
                    ItemCounts.text = string.Format("{0}", haveCount);
                }
                BorderImage.color = InformationalColor;
                SocketTypeLabel.color = InformationalColor;
                break;
            case SocketStates.socketable:
                QuantityLabel.text = string.Format("{0}/{1}", haveCount, needCount);
                // Ready means the count covers the need: 3/2 and 2/2 show the plus icon, while 1/2
                // takes the red branch.
                if (haveCount >= needCount)
                {
                    PlusImage.gameObject.SetActive(true);
                    BorderImage.color = SocketableReadyColor;
                    SocketTypeLabel.color = SocketableReadyColor;
                }
                else
                {
                    QuantityLabel.text = string.Format("<color=red>{0}</color>/{1}", haveCount, needCount);
                    BorderImage.color = SocketableMissingColor;
                    SocketTypeLabel.color = SocketableMissingColor;
                }
                QuantityLabel.gameObject.SetActive(true);
                break;
            case SocketStates.recipe:
                QuantityLabel.text = string.Format("{0}/{1}", haveCount, needCount);
                QuantityLabel.gameObject.SetActive(true);
                BorderImage.color = SocketableMissingColor;
                SocketTypeLabel.color = SocketableMissingColor;
                break;
            case SocketStates.socketed:
                BorderImage.color = SocketedColor;
                SocketTypeLabel.color = SocketedColor;
                break;
            case SocketStates.reward:
                // A single reward shows no count, and 5 shows as x5; the border and label colors
                // are left as they were.
                ItemCounts.gameObject.SetActive(haveCount > 1);
                ItemCounts.text = string.Format("x{0}", haveCount);
                break;
            case SocketStates.placed:
                if (!isCard)
                {
                    ItemCounts.gameObject.SetActive(true);
                    ItemCounts.text = string.Format("{0}", haveCount);
                }
                BorderImage.color = LockedColor;
                SocketTypeLabel.color = LockedColor;
                InUseImage.gameObject.SetActive(true);
                break;
            case SocketStates.locked:
                BorderImage.color = LockedColor;
                SocketTypeLabel.color = LockedColor;
                break;
            case SocketStates.faded:
                // Setup never deactivates FadeImage, so whether it shows afterwards depends on the
                // color set by Fade.
                FadeImage.gameObject.SetActive(true);
                ItemCounts.gameObject.SetActive(false);
                break;
        }
        // This runs after every state, so the stars panel always ends hidden; the StarsOn and
        // StarsOff children keep the states set above.
        StarsPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Changes only the color: clear makes the overlay invisible without deactivating it, and
    /// nothing shows unless FadeImage is active.
    /// </summary>
    public void Fade(bool fade)
    {
        FadeImage.color = fade ? FadeColor : Color.clear;
    }

    public enum SocketStates
    {
        blank,
        informational,
        recipe,
        socketable,
        socketed,
        locked,
        placed,
        reward,
        faded
    }
}
