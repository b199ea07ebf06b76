/*
 * Shows a building's mana cost as a gem and a number over the building. SetObject reads the card's
 * UX proto and the cost for the current god. LateUpdate then hides the indicator for foundations,
 * expansion blockers and non-removable cards, reloads the icon and cost when the UX proto changes,
 * and repositions it. Hiding uses CanvasGroup alpha rather than deactivation, so LateUpdate keeps
 * running.
 */
using TMPro;
using EVVONEX;
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using UnityEngine;
using UnityEngine.UI;


public class BuildingManaIndicator : MonoBehaviour
{
    private RectTransform _rectTransform;
    private RTSBaseObjectUX _object;
    private BuilderTerrain _terrain;

    public Image ManaGem;
    public TextMeshProUGUI ManaCost;
    private ProtoCardUX _protoCardUX;
    private CanvasGroup mCanvasGroup;

    bool mVisible = false;
    private bool Visible
    {
        get
        {
            return mVisible;
        }
        set
        {
            if (value == mVisible)
                return;

            
            // Until Start has fetched the CanvasGroup, only mVisible changes and alpha keeps its
            // prefab value; an equal value later returns early above.
            if (mCanvasGroup != null)
            {
                mCanvasGroup.alpha = value ? 1.0f : 0.0f;
            }
            
            mVisible = value;
        }
    }

    public void UpdatePosition()
    {
        if (!Visible ||
            _terrain == null ||
            _terrain.ActiveCamera == null ||
            _object == null ||
            _object.Visual == null ||
            _object.Visual.transform == null ||
            transform.parent == null)
        {
            return;
        }
        Vector3 position = Vector3.zero;

        // Maps the viewport point to the great-grandparent rect relative to its pivot. With size
        // 1000x500, pivot 0.5 and viewport (0.25, 0.5), the result is (-250, 0).
        Vector3 posVP = _terrain.ActiveCamera.WorldToViewportPoint(_object.GetVisualPosition());
        RectTransform rt = transform.parent.parent.parent.GetComponent<RectTransform>();
        posVP.x = posVP.x * rt.sizeDelta.x;
        posVP.y = posVP.y * rt.sizeDelta.y;
        posVP.x = posVP.x - (rt.sizeDelta.x * rt.pivot.x);
        posVP.y = posVP.y - (rt.sizeDelta.y * rt.pivot.y);
        position = posVP;
        _rectTransform.anchoredPosition = position;
        // Forces local z to 0 after the anchored position is set.
        _rectTransform.localPosition = new(_rectTransform.localPosition.x, _rectTransform.localPosition.y, 0);
    }

    public void SetObject(RTSBaseObjectUX obj, BuilderTerrain terrain)
    {
        _rectTransform = GetComponent<RectTransform>();
        _object = obj;
        _terrain = terrain;

        name = string.Format("{0} (ManaIndicator)", obj.Visual.name);
        _protoCardUX = obj.SimObject.RuntimeCardReference.CardProto.ProtoUx;
        ManaGem.SetSprite(UIManager.GetUISpriteByName(_protoCardUX.CardManaOrTypeIcon));
        // The cost is indexed by the current god's id at setup time; LateUpdate reloads it only
        // when the card's UX proto changes.
        UIHelperExtensions.SetText(ManaCost, obj.ProtoBuilding.GodManaCost[Anvil.BuilderSim.GetCurrentGod().Id].ToString());

        Visible = true;

        UpdatePosition();
    }

    void Start()
    {
        UpdatePosition();
        
        mCanvasGroup = gameObject.GetComponent<CanvasGroup>();
    }

    void LateUpdate()
    {
        if (_object == null)
        {
            return;
        }

        Visible = isActiveAndEnabled &&
                 _object.ProtoBuilding != null &&
                 !_object.ProtoBuilding.IsFoundation &&
                 !_object.ProtoBuilding.IsExpansionBlocker &&
                 _object.SimObject.RuntimeCardReference.IsNotNull &&
                 _object.SimObject.RuntimeCardReference.CardProto.Removable;

        if (Visible)
        {
            ProtoCardUX currentProtoUX = _object.SimObject.RuntimeCardReference.CardProto.ProtoUx;
            
            if (currentProtoUX != _protoCardUX)
            {
                _protoCardUX = currentProtoUX;
                
                ManaGem.SetSprite(UIManager.GetUISpriteByName(_protoCardUX.CardManaOrTypeIcon));
                UIHelperExtensions.SetText(ManaCost, _object.ProtoBuilding.GodManaCost[Anvil.BuilderSim.GetCurrentGod().Id].ToString());
            }

            UpdatePosition();
        }
    }

    void OnDestroy()
    {
        _rectTransform = null;
        _object = null;
        _terrain = null;

        mCanvasGroup = null;
    }
}
