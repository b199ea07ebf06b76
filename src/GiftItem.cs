/*
 * Fills one reward tile from one of four inputs: a count with a sprite, a count with a sprite
 * name, a RandomItemResult, or a loosely typed dictionary. Cards are shown through the
 * PlayableCard child and everything else through the Image child, so each path turns exactly one
 * of the two on. The result and dictionary paths first choose a sprite by item type, then apply it
 * in a shared non-card block that also resets the tile's scale to one.
 */
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GiftItem : MonoBehaviour
{
    // PUBLIC VARIABLES --------------------------------------------------------

    public TextMeshProUGUI Count;
    public Image Image;
    public PlayableCard Card;

    // PUBLIC METHODS ----------------------------------------------------------

    public void Setup(int amount, Sprite icon)
    {
        // Setup the normal Texture
        Image.sprite = icon;
        // These two simple overloads leave the Card, Image and Count visibility exactly as it was.
        Count.SetText($"x{amount}");
    }
    public void Setup(int amount, string icon)
    {
        Image.sprite = UIManager.GetUISpriteByName(icon);
        Count.SetText($"x{amount}");
    }
    public void Setup(RandomItemResult result)
    {
        Count.SetText($"x{result.ItemQty}");
        // The count is hidden for single items, so a quantity of 1 shows only the icon.
        Count.SetGameObjectActive(result.ItemQty > 1);
        
        Sprite curSprite = null;
        bool isCard = false;

        switch (result.Type)
        {
            case ProtoRandomItem.ItemType.card:

                ProtoCard card = result.ProtoAsCard;

                curSprite = UIManager.GetUISpriteByName(card.ProtoUx.Icon);
                isCard = true;

                Card.gameObject.SetActive(true);
                Image.gameObject.SetActive(false);

                // The card is shown at whichever is higher, the rolled star or the card's minimum.
                // For example, Star 2 with MinStars 3 gives 3, and Star 4 with MinStars 3 gives 4.
                Card.Setup(new PlayableCard.SetupState { ProtoCard = card, CardReference = new RuntimeCardReference(card.Id, result.Star > card.MinStars ? result.Star : card.MinStars) , Mode = PlayableCard.Mode.BattleReward });
                break;
            case ProtoRandomItem.ItemType.chest:

                ProtoChest chest = result.ProtoAsChest;

                curSprite = UIManager.GetUISpriteByName(chest.ChestIcon);

                break;
            case ProtoRandomItem.ItemType.resource:

                ProtoResource resource = result.ProtoAsResource;

                curSprite = UIManager.GetSpriteForResource(resource.ResourceType);
                // This prefixes the text already set above, so a quantity of 3 reads "+x3".
                Count.SetText($"+{Count.text}");

                // This sprite is overwritten by curSprite in the non-card block below, which holds
                // the same resource sprite.
                Image.sprite = UIManager.GetSpriteForResource(result.ProtoAsResource.ResourceType);

                break;
            case ProtoRandomItem.ItemType.table:

                ProtoRandomTable table = result.ProtoAsRandomTable;

                curSprite = UIManager.GetUISpriteByName(table.Icon);

                break;
            case ProtoRandomItem.ItemType.playerXp:

                // XP leaves curSprite null, and the non-card block below keeps the image hidden.
                Image.SetGameObjectActive(false);
                Count.SetText($"+{result.ItemQty}xp");
               
                break;
        }

        // Every non-card type ends here: the card is hidden and the image takes curSprite.
        if (!isCard)
        {
            Card.gameObject.SetActive(false);
            Image.gameObject.SetActive(result.Type != ProtoRandomItem.ItemType.playerXp);
            this.transform.localScale = Vector3.one;

            Image.sprite = curSprite;
        }
    }
    public void Setup(Dictionary<string, object> data)
    {
        // Get Data from our dictionary
        object curObj = null;

        // A missing key, or a value that is not a string, leaves type or value null, which falls
        // to the default case.
        string type = data.GetOrDefault("type", string.Empty) as string;
        string value = data.GetOrDefault("value", string.Empty) as string;
        int amount = 1;
        // A stars value of -1 can never exceed MinStars, so a card without a "stars" key shows at
        // its minimum.
        int stars = -1;

        if (data.TryGetValue("stars", out curObj))
        {
            // Values are unboxed as long before narrowing to int, so a number boxed as any other
            // type throws InvalidCastException here.
            stars = (int)(long)curObj;
        }

        if (data.TryGetValue("amount", out curObj))
        {
            amount = (int)(long)curObj;
        }
        // System for setting up the stuff via string
        Sprite curSprite = null;
        bool isCard = false;

        // Unlike the result overload, the count here is always shown with an "x" prefix, and no
        // branch adds "+".
        switch (type)
        {
            case "RandomTable":
                ProtoRandomTable table = RTSData.LoadedData.GetProtoObject<ProtoRandomTable>(value);

                curSprite = UIManager.GetUISpriteByName(table.Icon);
                break;
            case "CardPack":
                ProtoChest chest = RTSData.LoadedData.GetProtoObject<ProtoChest>(value);

                curSprite = UIManager.GetUISpriteByName(chest.ChestIcon);
                break;
            case "Resource":
                ProtoResource res = RTSData.LoadedData.GetProtoObject<ProtoResource>(value);

                curSprite = UIManager.GetSpriteForResource(res.ResourceType);
                break;
            case "XP":
            // XP, Building, Playable and Card entries all resolve to a ProtoCard and render as a
            // card.
            case "Building":
            case "Playable":
            case "Card":
                ProtoCard card = RTSData.LoadedData.GetProtoObject<ProtoCard>(value);

                curSprite = UIManager.GetUISpriteByName(card.ProtoUx.Icon);
                isCard = true;

                Card.gameObject.SetActive(true);
                Image.gameObject.SetActive(false);

                Card.Setup(new PlayableCard.SetupState { ProtoCard = card, CardReference = new RuntimeCardReference(card.Id, stars > card.MinStars ? stars : card.MinStars), Mode = PlayableCard.Mode.BattleReward });
                break;
            // An unrecognised type leaves curSprite null, so the image is shown with no sprite.
            default:

                break;
        }

        if (!isCard)
        {
            Card.gameObject.SetActive(false);
            Image.gameObject.SetActive(true);
            this.transform.localScale = Vector3.one;

            Image.sprite = curSprite;
        }

        Count.SetText($"x{amount}");
        Count.SetGameObjectActive(true);
    }
}
