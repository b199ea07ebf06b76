/*
 * Displays one received gift and lets the player claim it. Setup fills the row from a GiftData,
 * choosing amount, sender relation and expiry text, while SetGrayscale and SetColored switch the
 * whole row between claimed and unclaimed looks. ClickClaim checks the claim command and asks for
 * confirmation when the resources would overflow the storage cap; Claim then runs the command,
 * shows a toast, marks the gift claimed and its mail for deletion, greys the row and logs a stat.
 */
using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using L = EVVONEX.Core.Localization.LocalizedString;
using RTSData = EVVONEX.PELMEVEL.RTS.ProtoData.RTSData;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerGiftItem : MonoBehaviour {

    public RTSBuilderSim.GiftData GiftData;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI AmountText;
    public TextMeshProUGUI ExpireText;
    public TextMeshProUGUI RelationText;
    public Image BGImage;

    public Image ResourceImage;
    public BFButton ClaimButton;
    public TextMeshProUGUI ClaimText;
    public List<Image> ButtonImagesToGrey;

	public void Setup (RTSBuilderSim.GiftData data)
    {
        GiftData = data;

        // The proto is taken as a ProtoCard; only resource gifts set backer, icon and amount, e.g.
        // Qty 3 of a card worth 50 shows +150.
        ProtoCard cardProto = GiftData.GiftId.Proto as ProtoCard;
        
        //Setup gift 
        if (cardProto.Type == ProtoCard.CardProtoType.ResourceGift)
        {
            var resourceProto = cardProto.GetProtoResource();

            BGImage.SetSprite(UIManager.GetUISpriteByName(resourceProto.GiftBacker));
            ResourceImage.SetSprite(UIManager.GetSpriteForResource(resourceProto.ResourceType));

            AmountText.SetText(string.Format("+{0}", (GiftData.Qty * cardProto.ResourceValue)));
        }

        // Guild membership is checked before friendship, so a sender who is both is labelled
        // Guildmate.
        if(GuildManagerUX.Instance.IsUserInGuild(GiftData.FromBFID))
        {
            RelationText.SetText(RTSData.LocString("Guildmate"));
            RelationText.SetColor(UIManager.Instance.GreenButton);
        }
        else if(FriendManagerUX.Instance.IsFriend(GiftData.FromBFID))
        {
            RelationText.SetText(RTSData.LocString("Friend"));
            RelationText.SetColor(UIManager.Instance.Blue);
        }
        else
        {
            RelationText.SetText(string.Empty);
        }
        
        NameText.SetText(GiftData.FromUsername);
        if (GiftData.Claimed)
        {
            SetGrayscale();
            ExpireText.SetText(string.Empty);
        }
        else
        {
            SetColored();
            // Remaining time is whole seconds until ExpireTime in UTC, truncated by the int cast:
            // 90.7 seconds left becomes 90.
            ExpireText.SetText(RTSData.LocStringFormat("Expires in {0}", UIHelpers.SecondsToTimeString((int)(GiftData.ExpireTime - System.DateTime.UtcNow).TotalSeconds)));
        }


        ClaimButton.SetGameObjectActive(!GiftData.Claimed);
        
    }

    public void SetGrayscale()
    {
        NameText.SetColor(UIManager.Instance.DisabledText);
        AmountText.SetColor(UIManager.Instance.DisabledText);
        ExpireText.SetColor(UIManager.Instance.DisabledText);
        RelationText.SetColor(UIManager.Instance.DisabledText);
        // The grayscale material plus the disabled colour marks a claimed gift; SetColored
        // reverses each change by clearing materials to null and resetting colours to white.
        BGImage.material = UIManager.Instance.UiGrayscaleMaterial2DRect;
        BGImage.SetColor(UIManager.Instance.DisabledText);
        ResourceImage.material = UIManager.Instance.UiGrayscaleMaterial2DRect;
        ResourceImage.SetColor(UIManager.Instance.DisabledText);
        ClaimText.SetColor(UIManager.Instance.DisabledText);
        for(int i = 0; i < ButtonImagesToGrey.Count; i++)
        {
            ButtonImagesToGrey[i].material = UIManager.Instance.UiGrayscaleMaterial2DRect;
            ButtonImagesToGrey[i].SetColor(UIManager.Instance.DisabledText);
        }
    }

    public void SetColored()
    {
        NameText.SetColor(Color.white);
        AmountText.SetColor(Color.white);
        ExpireText.SetColor(Color.white);
        RelationText.SetColor(Color.white);
        BGImage.material = null;
        BGImage.SetColor(Color.white);
        ResourceImage.SetColor(Color.white);
        ResourceImage.material = null;
        ClaimText.SetColor(Color.white);
        for(int i = 0; i < ButtonImagesToGrey.Count; i++)
        {
            ButtonImagesToGrey[i].material = null;
            ButtonImagesToGrey[i].SetColor(Color.white);
        }
    }

    public void ClickClaim()
    {
        var claimCmd = new ClaimPlayerGiftCommand(GiftData.MailId);
        // Nothing happens if the command cannot execute against the local builder sim.
        if(claimCmd.CanExecute(EVVONEX.Anvil.Anvil.BuilderSim))
        {
            var cardProto = GiftData.GiftId.Proto as ProtoCard;

            int resourceGained = GiftData.Qty * cardProto.ResourceValue;
            // Overflow is the gained amount plus what is stored minus the cap: gaining 150 with
            // 900 stored and a cap of 1000 gives 50, so the user must confirm and the message is
            // formatted with 50; zero or less claims straight away.
            FixedPointNumber resourceCapChange = (long)resourceGained + (EVVONEX.Anvil.Anvil.BuilderSim.GetResourceAmount(cardProto.GetProtoResource().ResourceType)) - EVVONEX.Anvil.Anvil.BuilderSim.GetResourceCap(cardProto.GetProtoResource().ResourceType);
            if (resourceCapChange > FixedPointNumber.Zero)
            {
                UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckAndX,
                    RTSData.LocString("are_you_sure?"),
                    RTSData.LocStringFormat("gift_claim_at_cap",cardProto.GetProtoResource().FriendlyName, resourceCapChange.ToInt(),cardProto.GetProtoResource().FriendlyName),
                        RTSData.LocString("Claim"),
                        RTSData.LocString("Cancel"),
                        () =>
                        {
                            Claim(claimCmd);
                        },
                        null);
            }
            else
            {
                Claim(claimCmd);
            }
        }
    }

    public void Claim(ClaimPlayerGiftCommand cmd)
    {
        // After the command is processed the row is updated locally: Claimed is set, the mail is
        // marked for deletion, the expiry is cleared, the row is greyed and the claim button
        // hidden.
        EVVONEX.Anvil.Anvil.UxManager.ProcessBuilderCommand(cmd);
        var cardProto = GiftData.GiftId.Proto as ProtoCard;

        UIManager.ToasterInstance.PushToaster(new ToasterMessage.MessageData
        {
            Text = RTSData.LocString("Received") + " " + cardProto.GetProtoResource().FriendlyName,
            Text2 = string.Format("+{0}",(GiftData.Qty * cardProto.ResourceValue)),
            Icon = UIManager.GetSpriteForResource((cardProto.GetProtoResource().ResourceType)),
            toastType = ToasterMessage.ToasterType.MailClaim
        });
        GiftData.Claimed = true;
        GiftManagerUX.Instance.MarkMailForDelete(GiftData.MailId);
        ExpireText.SetText(string.Empty);
        SetGrayscale();
        ClaimButton.SetGameObjectActive(false);


        // A one-copy card reference supplies the star count for the stat name, which is statId
        // followed by the stars as two digits, e.g. 3 stars gives a 03 suffix; the logged quantity
        // is the gift's Qty.
        var gift = new RuntimeCardReference(GiftData.GiftId, 1);
        string itemstatname = cardProto.statId +
            gift.Stars.ToString("00");
        EVVONEX.Stats.StatsTracking.LogBFEGiftClaim(itemstatname, GiftData.Qty);
    }
}
