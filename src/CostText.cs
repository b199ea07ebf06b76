/*
 * Shows one resource cost as an amount, the resource's friendly name and its icon, coloured by
 * whether the builder sim holds enough of that resource. Every Setup overload ends in the
 * (resource, int, Options) version. A FixedPointNumber cost is turned into an int there and then
 * back into a FixedPointNumber, and that converted value is what CostsMet compares. The resource
 * and cost stored by Setup are reused later by Refresh. Awake must run before Setup so the click
 * image and the "met" colour are ready.
 */
using EVVONEX.Anvil;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CostText : MonoBehaviour
{
    public TextMeshProUGUI Text;
    public TextMeshProUGUI CostType;
    public Image ResourceImage;

    private Color _costsMet;
    /// <summary>
    /// Red colour for a cost the player can't pay, with each channel in the 0–1 range.
    /// </summary>
    private readonly Color _costNotMet = new Color(1f, 0.20392157f, 0.20392157f);
    private RTSResource _resource;
    private FixedPointNumber _cost;
    private Image _clickImage;

    public class CostTextData
    {
        public RTSResource Resource;
        public int Amount;
    }

    public class Options
    {
        public string FormatString = "{0}";
        public bool AdjustColor = true;
        public bool Interactable = true;
        public bool IsDollars = false;
        public bool IsWallCost = false;
    }

    public bool CostsMet
    {
        // When no BuilderSim exists, every cost counts as met.
        get => (Anvil.BuilderSim == null || (Anvil.BuilderSim.GetResourceAmount(_resource) >= _cost));
    }

    private void Awake()
    {
        _clickImage = GetComponent<Image>();
        // Until Awake sets this, the field holds default(Color), which is transparent black.
        _costsMet = UIHelpers.HexToColor("FFCE00FF");
    }

    public void Setup(RTSResource res, FixedPointNumber cost)
    {
        Setup(res, cost, new Options());
    }

    public void Setup(RTSResource res, FixedPointNumber cost, Options options)
    {
        Setup(res, cost.ToInt(), options);
    }

    public void Setup(RTSResource res, int cost)
    {
        Setup(res, cost, new Options());
    }

    public void Setup(RTSResource res, int cost, Options options)
    {
        Text.SetText(string.Format(options.FormatString, cost));
        // The resource enum's name is used as the key for its proto object, and that object's
        // friendly name becomes the cost-type label.
        CostType.SetText(RTSData.LoadedData.GetProtoObject<ProtoResource>($"{res.ToString()}").FriendlyName);

        _cost = FixedPointNumber.Create(cost);
        _resource = res;

        SetIcon(res);

        if (_clickImage != null)
        {
            _clickImage.raycastTarget = options.Interactable;
        }

        // Zero costs skip this colouring, because the block below shows them as white "Free" text.
        if (options.AdjustColor && cost > 0)
        {
            Text.color = (CostsMet && cost > 0) ? _costsMet : _costNotMet;
        }

        // don't show the cost icon if the cost is free
        if (cost == 0)
        {
            // A free wall cost keeps its icon visible; any other free cost hides it.
            if (!options.IsWallCost)
                ResourceImage.gameObject.SetActive(false);

            Text.SetText(RTSData.LocString("Free"));
            Text.SetColor(Color.white);
        }
    }

    /// <summary>
    /// Leaves _resource and _cost as they were, so a later Refresh colours the text using whatever
    /// an earlier Setup stored.
    /// </summary>
    public void SetupDollars(string dollarAmount)
    {
        if (ResourceImage != null)
        {
            ResourceImage.gameObject.SetActive(false);
        }

        Text.SetText(dollarAmount);

        Text.color = Color.white;
    }

    private void SetIcon(RTSResource res)
    {
        if (ResourceImage != null)
        {
            ResourceImage.sprite = UIManager.GetSpriteForResource(res);
            ResourceImage.gameObject.SetActive(true);
        }
    }

    public void Refresh()
    {
        // The text turns white only when the cost is both met and above zero; in every other case
        // it gets the red colour.
        Text.color = (CostsMet && _cost > 0) ? Color.white : _costNotMet;
    }
}
