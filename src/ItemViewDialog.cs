/*
 * Dialog that shows one card or a card proto with its name, icon, description, stars and stat
 * lines. Setup casts its argument to SetupData and fills the view from the card when one is given,
 * otherwise from the proto. It then either switches to the info-only layout or keeps the upgrade
 * layout, builds the stats and finally invokes the callback. SetAssociatedCard copies the card's
 * proto into the stored setup, which SetInfoOnly reads when no card is set, so setup must be
 * assigned before either of them runs.
 */
using System;
using System.Collections.Generic;
using EVVONEX;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ItemViewDialog : DialogBaseWithListener
{
    public RectTransform MaterialPanel;
    public Image ItemImage, UnitImage;
    public TextMeshProUGUI ItemName;
    public GameObject UnitOnlyPanel, ItemMaterialPrefab, DebugMaterialAddButton;
    public GameObject InfoPanel, UpgradePanel;
    public Text TipText;
    public TextMeshProUGUI XPText, HPText, LevelText, StorageText;
    public Text UpgradeLimitingText;
    public Text ItemDescription;
    public TextMeshProUGUI LevelTextInfo;
    public Transform StatPanelInfo;
    public Text Shards;
    public CostText UpgradeCost, UpgradeCostOther, UpgradeCitizenCost;
    public TextMeshProUGUI UpgradeTime;
    public GameObject StatTextPrefab;
    public GameObject LockedPanel;
    public Text NumberOfBuilders;
    public BFButton UpgradeButton, PromoteButton;
    public TextMeshProUGUI ActionText;

    Sprite mSprite;
    public List<GameObject> Stars;

    [HideInInspector] public RTSCardInstanceData mAssociatedCard;

    /// <summary>
    /// Arguments for Setup: data takes priority, and protoCard is used only when data is null.
    /// </summary>
    public sealed class SetupData
    {
        public RTSCardInstanceData data;
        public bool isInfoOnly;
        public RTSBuilderObjectUX upgradeBuilding;
        public RTSBuilderObjectUX buildingUX;
        public List<RTSBuilderObjectUX> upgradeWallSegments;
        public ProtoCard protoCard;
    }

    SetupData setup;
    public GameObject IchorSlider, GemSlider, GoldSlider, FoodSlider;

    public override void Setup(object setupData, Action callback)
    {
        SetSimulation(EVVONEX.Anvil.Anvil.BuilderSim);
        // The cast throws InvalidCastException for any other argument type, and setup must be
        // stored before SetAssociatedCard writes into it.
        setup = (SetupData)setupData;
        if (setup.data != null)
        {
            SetAssociatedCard(setup.data);
        }
        else
        {
            SetAssociatedProto(setup.protoCard);
        }

        if (setup.isInfoOnly)
        {
            SetInfoOnly();
            SetStats(Upgrade: false);
        }
        else
        {
            SetStats();
        }

        callback?.Invoke();
    }

    public override void Cleanup()
    {
        base.Cleanup();
    }

    public void SetAssociatedCard(RTSCardInstanceData data)
    {
        mAssociatedCard = data;
        setup.protoCard = data.Proto;
        ItemName.SetText(data.ProtoUX.FriendlyName);
        ItemDescription.text = data.ProtoUX.FriendlyDesc;
        mSprite = UIManager.GetUISpriteByName(data.ProtoUX.Icon);
        ItemImage.sprite = mSprite;

        // Star i is shown only when i < Stars, so a card with 3 stars lights three entries and a
        // 1-star card lights one.
        for (int i = 0; i < Stars.Count; ++i)
        {
            if (i < data.Stars)
            {
                Stars[i].SetActive(true);
            }
            else
            {
                Stars[i].SetActive(false);
            }
        }
        ActionText.SetText(RTSData.LocString("Upgrade"));
    }

    public void SetAssociatedProto(ProtoCard proto)
    {
        // With no proto or a null UX id, the method returns and leaves the previous name,
        // description and icon in place.
        if (proto == null || proto.UxId == ProtoId.Null)
        {
            return;
        }
        ProtoCardUX ux = proto.UxId.Proto as ProtoCardUX;
        // The title is built from the localized "Research {0}?" pattern, and the action button
        // reads Research instead of Upgrade.
        ItemName.SetText(RTSData.LocStringFormat("Research {0}?", ux.FriendlyName));
        ItemDescription.text = ux.FriendlyDesc;
        mSprite = UIManager.GetUISpriteByName(ux.Icon);
        ItemImage.sprite = mSprite;
        ActionText.SetText(RTSData.LocString("Research"));
    }

    public override void OnExitButtonClicked()
    {
        // The dialog closes only when a dialog of this type is on the UI stack; otherwise the
        // click does nothing.
        if (UIManager.Instance.IsDialogOnStack<ItemViewDialog>())
        {
            base.OnExitButtonClicked();
        }
    }

    public void SetInfoOnly()
    {
        UpgradePanel.SetActive(false);
        InfoPanel.SetActive(true);
        XPText.gameObject.SetActive(false);
        if (mAssociatedCard != null)
        {
            // Resets the title to the plain friendly name, replacing the "Research ...?" title set
            // for a proto.
            ItemName.SetText(mAssociatedCard.ProtoUX.FriendlyName);
        }
        else
        {
            ItemName.SetText((setup.protoCard.UxId.Proto as ProtoCardUX).FriendlyName);
        }
        IchorSlider.SetActive(false);
        GemSlider.SetActive(false);
        GoldSlider.SetActive(false);
        FoodSlider.SetActive(false);
    }

    public void SetStats(bool Upgrade = true)
    {
        // Stats are built only for a real card; a proto-only dialog gets none.
        if (mAssociatedCard != null)
        {
            RuntimeCardReference cardref = new RuntimeCardReference(mAssociatedCard);
            UIHelpers.SetupStatsForCardUpgrade(cardref, StatPanelInfo, StatTextPrefab, RuntimeCardReference.Null, FVector2.Zero);
        }
    }

    public override void Hide()
    {
        base.Hide();
    }

    public override void OnFocused()
    {
        base.OnFocused();
    }
}
