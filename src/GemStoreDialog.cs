/*
 * Builds a gem store list from the "gem_store_items" property bag and lets each entry add gems
 * directly. GemStoreDialog.Setup creates one GemStoreButton per string entry, reads its name, gem
 * count and price through index-based keys, and parents it under the panel. Clicking a button
 * plays a sound, processes a resource-modify command that adds its gem count, and pops the store
 * dialog. Each button keeps its own gem amount, so OnClick needs no further lookup.
 */
using UnityEngine;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using TMPro;
using System.Collections.Generic;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.Core.Math;
using System;

public class GemStoreButton : MonoBehaviour
{
    public UnityEngine.UI.Image ItemImage;
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Cost;
    public TextMeshProUGUI NumberGems;

    /// <summary>
    /// Display and purchase values for one store entry, filled in by GemStoreDialog.Setup.
    /// </summary>
    public struct SetupData
    {
        public string FriendlyName;
        public int NumberGems;
        public FixedPointNumber Cost;
    };

    /// <summary>
    /// The number of gems granted on click, copied from SetupData.NumberGems.
    /// </summary>
    private int gems;

    void Start()
    {

    }

    public void Setup(SetupData data)
    {
        Name.SetText(data.FriendlyName);
        // The price is shown with a dollar prefix, using FixedPointNumber's own string form.
        Cost.text = "$" + data.Cost.ToString();
        gems = data.NumberGems;
        NumberGems.text = "+" + data.NumberGems.ToString();
    }

    void Update()
    {

    }

    public void OnClick()
    {
        BFAudioManager.PlaySound("ui_deduct_gold");
        // Adds exactly the stored gem count to the gems resource.
        Anvil.UxManager.ProcessBuilderCommand(new DebugModifyResourcesCommand(RTSResource.gems, gems, ModifyOperation.Add, true));
        UIManager.Instance.PopDialog<GemStoreDialog>();
    }
}

public class GemStoreDialog : DialogBaseWithListener
{
    public Transform GemStoreButtonPanel;
    public GameObject GemStoreButtonPrefab;

    public override void Setup(object setupData, System.Action callback)
    {
        ProtoPropertyBag bag = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("gem_store_items");
        Dictionary<string, string> strings = bag.GetStrings();

        // Entries are keyed by index. For each i from 0 to Count-1, the bag must hold a string
        // under "i", and may hold "i_Gems" (default 50) and "i_Cost" (default zero). For example,
        // three strings give buttons for keys 0, 1 and 2. If an index key is missing, the
        // dictionary indexer throws.
        for (int i = 0; i < strings.Count; i++)
        {
            GameObject buttonInstance = Instantiate(GemStoreButtonPrefab);
            GemStoreButton gemStoreButton = buttonInstance.GetComponent<GemStoreButton>();
            // Passing false to SetParent keeps the prefab's local layout instead of preserving its
            // world position.
            gemStoreButton.transform.SetParent(GemStoreButtonPanel, false);
            gemStoreButton.Setup(new GemStoreButton.SetupData() { FriendlyName = strings[i.ToString()], NumberGems = bag.GetInt(i.ToString() + "_Gems", 50), Cost = bag.GetReal(i.ToString() + "_Cost", FixedPointNumber.Zero) } );
        }

        // The callback runs once every button exists.
        if (callback != null)
            callback();
    }

    public override void OnFocused()
    {
        base.OnFocused();
        // Focusing the store hides the active UX overlay dialog.
        Anvil.ActiveUX.OverlayDialog.gameObject.SetActive(false);
    }
}
