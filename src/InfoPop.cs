/*
 * Fills an info popup's body and title text for one resource or status type, and moves it onto a
 * target transform. The body text comes from the "ui_info_popups" property bag. The level type
 * builds its text from the player's XP and rank data instead.
 */
using UnityEngine;
using UnityEngine.UI;

using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS.ProtoData;

public class InfoPop : MonoBehaviour
{
    public enum InfoPopType
    {
        gold,
        food,
        level,
        citizens,
        laurels,
        god,
    }
    public enum InfoPopSide
    {
        left,
        middle,
        right
    }

    public InfoPopType Type = InfoPopType.gold;
    public Text InfoPopText;       
    public Text InfoPopTitleText;

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    //NOTE: This is where you want to set the text based on protodata values
    public void SetType(InfoPopType type)
    {
        // The property bag is looked up on every call, and each type reads its own key from it.
        var data = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("ui_info_popups");

        switch (type)
        {
            case InfoPopType.gold:
                InfoPopText.text = data.GetString("gold");
                InfoPopTitleText.text = "Gold";
                break;
            case InfoPopType.food:
                InfoPopText.text = data.GetString("food");
                InfoPopTitleText.text = "Food";
                break;
            case InfoPopType.level:
                // A null next rank means there is no higher rank, so the XP line omits the
                // required total. Otherwise it reads, for example, "XP: 450 / 600".
                if(RTSData.LoadedData.GetNextPlayerRankForXp(Anvil.BuilderSim.PlayerXp) != null)
                {
                    InfoPopText.text = "Level: " + RTSData.LoadedData.GetPlayerRankForXp(Anvil.BuilderSim.PlayerXp).Level + "\n" +
                        "XP: " + Anvil.BuilderSim.PlayerXp + " / " + RTSData.LoadedData.GetNextPlayerRankForXp(Anvil.BuilderSim.PlayerXp).RequiredXp + "\n" + data.GetString("level");
                }
                else
                {
                    InfoPopText.text = "Level: " + RTSData.LoadedData.GetPlayerRankForXp(Anvil.BuilderSim.PlayerXp).Level + "\n" +
                        "XP: " + Anvil.BuilderSim.PlayerXp + "\n" + data.GetString("level");
                }
                InfoPopTitleText.text = "XP";
                break;
            case InfoPopType.citizens:
                InfoPopText.text = data.GetString("citizens");
                InfoPopTitleText.text = "Citizens";
                break;
            case InfoPopType.laurels:
                InfoPopText.text = data.GetString("laurels");
                InfoPopTitleText.text = "Laurels";
                break;
            case InfoPopType.god:
                var godName = Anvil.BuilderSim.GetCurrentGodName();
                // Capitalizes the first letter of the god name and appends the bag text. This
                // requires a non-empty name, since godName[0] throws on an empty one. The title
                // text is left as it was.
                InfoPopText.text = char.ToUpper(godName[0]) + godName.Substring(1) + data.GetString("god");
                break;
        }
    }

    /// <summary>
    /// A null obj leaves both the position and the visibility unchanged.
    /// </summary>
    public void SetObject(Transform obj, InfoPopSide side = InfoPopSide.middle)
    {
        if(obj != null)
        {
            transform.position = obj.position;
            gameObject.SetActive(true);
        }
    }

    private void Hide()
    {
        gameObject.SetActive(false);
    }
}
