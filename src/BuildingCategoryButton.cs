/*
 * Fills a build-category button from a ProtoBuildLimits entry (title, category sprite, blank limit
 * label) and stores the entry. OnClick, which must follow Setup, then has the top PlaceCardOverlay
 * show that category's building cards.
 */
using UnityEngine;
using UnityEngine.UI;


using TMPro;

using EVVONEX;
using EVVONEX.Anvil;
using EVVONEX.UX.RTS;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;

public class BuildingCategoryButton : MonoBehaviour
{
    public TextMeshProUGUI Title;
    public TextMeshProUGUI LimitText;
    public Image Image;

    ProtoBuildLimits mLimit;

    public GameObject pip;//tutorial

    public void Setup(ProtoBuildLimits limit)
    {
        UIHelperExtensions.SetText(Title, limit.FriendlyName);

        Image.sprite = UIManager.GetUISpriteByName(limit.CategorySprite);

        mLimit = limit;

        //tutorial pip for walls
        if(limit.FriendlyName == "Walls")
        {
            // For the Walls category the pip shows only while the builder sim's associated wall is
            // null.
            pip.SetActive(Anvil.BuilderSim.AssociatedWall.IsNull == true);
        }
        else
        {
            pip.SetActive(false);
        }

        UIHelperExtensions.SetText(LimitText, string.Empty);
    }

    public void OnClick()
    {
        UIManager.Instance.GetTopDialog<PlaceCardOverlay>().SetupBuildingCards(mLimit);
    }
}
