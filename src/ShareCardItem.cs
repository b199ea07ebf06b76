/*
 * Fills one card slot in a friend card-share list from a SharedFriendData entry. Setup first
 * configures the PlayableCard and resets its visuals. It then marks the slot as equipped when the
 * builder army's shared friend data has the same card and BFID, and shows a cooldown and reuse
 * cost when usage data says the card is not ready. Finally it grays the slot when a
 * SetFriendCardCommand for this entry cannot run. Later steps overwrite colors and alpha set by
 * earlier ones, so their order decides what is shown.
 */
using System;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using static EVVONEX.PELMEVEL.RTS.RTSBuilderSim;
using UnityEngine;

public class ShareCardItem : MonoBehaviour
{
    public PlayableCard                    Card;

    public TMPro.TextMeshProUGUI FriendName;
    public TMPro.TextMeshProUGUI AvailableState;

    public GameObject BottomTray;
    public TMPro.TextMeshProUGUI NoCardChoiceText;
    public TMPro.TextMeshProUGUI NameText;

    private RuntimeCardReference _sharedCard;
    private long _sharedCardBFID;
    public TMPro.TextMeshProUGUI ShareCooldown;
    public CostText              FriendRefreshCost;

    public void Setup(SharedFriendData data, System.Action<PlayableCard> callback)
    {
        // An empty shared card puts the card in EmptySlot mode with its socket lock shown;
        // otherwise it is a ShareCard with the callback attached.
        Card.Setup(new PlayableCard.SetupState
                   {
                       CardReference   = data.SharedCard,
                       Mode            = data.SharedCard.IsNull ? PlayableCard.Mode.EmptySlot : PlayableCard.Mode.ShareCard,
                       ShareFriendData = data,
                       Callback        = callback
                   });

        UIHelperExtensions.SetGameObjectActive(Card.SocketLock, data.SharedCard.IsNull);
        UIHelperExtensions.SetGameObjectActive(Card.NamePlate,  false);
        UIHelperExtensions.SetGameObjectActive(Card.Name,       false);


        // Card.Setup has already filled Card.Name, so its text can be copied to NameText while the
        // card's own name and plate stay hidden.
        UIHelperExtensions.SetText(NameText, Card.Name.text);

        // The bottom tray and the no-card text are opposites: exactly one is shown, chosen by
        // whether a card is shared.
        UIHelperExtensions.SetGameObjectActive(BottomTray, data.SharedCard.IsNotNull);
        UIHelperExtensions.SetGameObjectActive(NoCardChoiceText, data.SharedCard.IsNull);

        SharedFriendData equippedArmy = Anvil.BuilderSim.Army.SharedFriendData;

        // Both the card and the BFID must match, so the same card shared from another entry is not
        // marked equipped; a null army entry or an empty army card means nothing is equipped.
        bool isEquipped = (equippedArmy != null && equippedArmy.SharedCard.IsNotNull && equippedArmy.SharedCard == data.SharedCard && equippedArmy.BFID == data.BFID);

        Card.SetSelected(isEquipped);
        Card.SetGlowing(isEquipped);

        Card.Bump(isEquipped);
        // These reset the slot to the available look; the usage and command checks below may
        // change them again.
        UIHelperExtensions.SetGameObjectActive(Card.FadeImage, false);
        Card.SetGrayscale(false);
        UIHelperExtensions.SetGameObjectActive(Card.CardLevelPanel, true);

        UIHelperExtensions.SetGameObjectActive(FriendRefreshCost, false);
        UIHelperExtensions.SetGameObjectActive(ShareCooldown, false);

        Card.SetStars(data.SharedCard.Stars);

        // AvailableState shows the source enum's name in green at full alpha unless a later check
        // changes it.
        UIHelperExtensions.SetText(AvailableState, data.source.ToString());
        Card.CardPanel.alpha    = 1;
        AvailableState.color    = Color.green;

        SharedCardUsageData cardUsageData;
        if(Anvil.BuilderSim.SharedCardUsageList.TryGetValue(data.BFID, out cardUsageData))
        {
            if(cardUsageData.Ready)
            {
                UIHelperExtensions.SetGameObjectActive(FriendRefreshCost, false);
                UIHelperExtensions.SetGameObjectActive(ShareCooldown, false);
            }
            // If the card isn't ready, indicate that
            else
            {
                // Remaining cooldown is 24 hours after the first use minus now; a first use 6.5
                // hours ago leaves 17.5 hours. When the result is zero or less nothing changes and
                // the ready look stays.
                TimeSpan cooldown = cardUsageData.FirstUseTimestamp + TimeSpan.FromHours(24) - Anvil.BuilderSim.Now;
                if(cooldown > TimeSpan.Zero)
                {
                    UIHelperExtensions.SetText(ShareCooldown, UIHelpers.SecondsToTimeString((int)cooldown.TotalSeconds));
                    // Reuse cost grows with the use count: ReuseFriendCardCost times NumUses, so a
                    // cost of 10 after 2 uses shows 20 aether.
                    FriendRefreshCost.Setup(RTSResource.aether, RTSData.ProtoGlobals.ReuseFriendCardCost * cardUsageData.NumUses);

                    UIHelperExtensions.SetGameObjectActive(ShareCooldown, true);
                    UIHelperExtensions.SetGameObjectActive(FriendRefreshCost, true);

                    AvailableState.color    = Color.yellow;
                    // Yellow text and half alpha mark a card that is still cooling down.
                    Card.CardPanel.alpha    = 0.5f;
                }
            }
        }

        SetFriendCardCommand setCommand = new SetFriendCardCommand(data);

        System.Collections.Generic.List<string> messages = new System.Collections.Generic.List<string>();
        // CanExecute decides the final look: when it fails, the label turns gray without its
        // vertex gradient and the card goes grayscale, over any green or yellow set above.
        if(!setCommand.CanExecute(Anvil.BuilderSim, messages))
        {
            AvailableState.color                = new Color(0.6f, 0.6f, 0.6f);
            AvailableState.enableVertexGradient = false;
            Card.SetGrayscale(true);
        }
        else
        {
            AvailableState.enableVertexGradient = true;
            Card.SetGrayscale(false);
        }

        // Display friend name
        UIHelperExtensions.SetText(FriendName, data.PlayerName);
        UIHelperExtensions.SetGameObjectActive(FriendName,true);
    }
}
