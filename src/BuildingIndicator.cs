/*
 * Floats a resource or gift icon over a building in build mode. SetBuilding stores the building
 * and terrain and uses an "Indicator" child of the visual as the anchor when there is one. It then
 * places the icon and picks its sprite from the production type. LateUpdate, also reached through
 * PublicUpdate, decides each frame whether the icon shows, tints resource producers by whether
 * they are below cap, and repositions it. The headquarters shows a present only while gifts are
 * unclaimed.
 */
using UnityEngine;
using UnityEngine.UI;

using System;

using EVVONEX;
using EVVONEX.Anvil;
using EVVONEX.UX.RTS;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;

public class BuildingIndicator : MonoBehaviour
{
    public Image ResourceSprite;
    public Image SpriteBackground;
    public Color CollectColor;
    public Color CannotCollectColor;
    public Animator BounceAnimator;
    public GameObject BounceFX;

    private RectTransform _rectTransform;
    private RTSBuilderObjectUX _building;
    private BuilderTerrain _terrain;
    public RTSBuilderObjectUX Building => _building;

    /// <summary>
    /// _offset is the visual's "Indicator" child; when it exists, its screen position and local
    /// scale drive the icon instead of the projected visual position.
    /// </summary>
    private bool _usingOffset = false;
    private Transform _offset;

    private void UpdatePosition()
    {
        if (_terrain == null ||
            _terrain.ActiveCamera == null ||
            _building == null ||
            _building.Visual == null ||
            _building.Visual.transform == null)
        {
            return;
        }
        
        float scale = _terrain.ActiveCameraControl.GetCurrentScale();

        string buildingFamily = Building.ProtoBuilding.Family;
        if (buildingFamily.Contains("garrison"))
        {
            scale *= 2;
        }
        else if (buildingFamily.Contains("spell_tower"))
        {
            scale *= 1.5f;
        }

        Vector3 position;
        if (_usingOffset)
        {
            // With an anchor, the icon sits at the anchor's screen point and copies its local
            // scale; without one it sits 50 units above the projected visual.
            position = UIHelpers.WorldToScreenPoint(_terrain.ActiveCamera, _offset.position);
            _rectTransform.localScale = _offset.localScale;
        }
        else
        {
            position = UIHelpers.PositionOffsetFromWorldObject(_terrain.ActiveCamera, _building.Visual, transform, Vector3.zero);
            position.y += 50;
        }

        // The headquarters swaps in the present sprite and rises another 100, so without an anchor
        // it ends 150 above the projected point.
        if (Building.ProtoUnit.Tags[ProtoUnitTag.Headquarters])
        {
            scale *= 1.5f;

            //It can keep the present sprite always since gift is only appearing since gift is always available
            ResourceSprite.SetSprite(UIManager.GetUISpriteByName("Icon_Present"));

            position.y += 100;
        }

        _rectTransform.position = position;
        
        // This is the same transform whose scale was copied from the anchor, so the fixed 0.75 is
        // what remains.
        gameObject.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
    }

    void OnDestroy()
    {
        _building = null;
        _terrain = null;
    }

    void UpdateResourceIcon()
    {
        if (_building == null)
        {
            return;
        }

        // Card and table producers share the card-generator icon, and any other type gets the
        // sprite for RTSResource.cMaxResources.
        switch (Building.ProtoBuilding.ResourceType)
        {
            case ProtoBuilding.ProductionType.resource:
                ProtoResource protoResource = Building.ProtoBuilding.ResourceId.Proto as ProtoResource;
                ResourceSprite.sprite = UIManager.GetSpriteForResource(protoResource.ResourceType);
                break;
            case ProtoBuilding.ProductionType.card:
                ResourceSprite.sprite = UIManager.GetUISpriteByName("icon_cards_generator");
                break;
            case ProtoBuilding.ProductionType.table:
                ResourceSprite.sprite = UIManager.GetUISpriteByName("icon_cards_generator");
                break;
            default:
                ResourceSprite.sprite = UIManager.GetSpriteForResource(RTSResource.cMaxResources);
                break;
        }
    }
    
    public void SetBuilding(RTSBuilderObjectUX building, BuilderTerrain terrain)
    {
        _rectTransform = GetComponent<RectTransform>();
        _building = building;
        _terrain = terrain;

        ResourceSprite.gameObject.SetActive(true);

        //try to find icon
        RTSBaseObjectVisual visual = _building?.Visual;
        // _usingOffset follows whether the current visual has an anchor.
        if (visual != null)
        {
            _offset = visual.gameObject.transform.Find("Indicator");
            _usingOffset = _offset != null;
        }
        else
        {
            _offset = null;
            _usingOffset = false;
        }

        UpdatePosition();
        UpdateResourceIcon();
    }

    /// <summary>
    /// Runs LateUpdate for unit-training buildings, and otherwise only while the indicator is
    /// inactive, because Unity sends no LateUpdate to inactive objects. An inactive training
    /// building therefore runs it twice.
    /// </summary>
    public void PublicUpdate()
    {
        if (Building.ProtoBuilding.CanTrainUnits)
        {
            LateUpdate();
        }

        if (gameObject.activeSelf)
        {
            return;
        }

        LateUpdate();
    }

    void LateUpdate()
    {
        if (Anvil.BuilderSim == null) {
            return;
        }
        RTSBuilderSim builderSim = Anvil.BuilderSim;
        RTSBuilderObject building = _building.SimObject as RTSBuilderObject;

        bool visible = false;

        if (building == null || building.IsUnderConstruction)
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
            return;
        }
        
        if (building.IsResourceCollector &&
            building.ProtoBuilding.ResourceType == ProtoBuilding.ProductionType.resource)
        {
            ProtoResource protoResource = Building.ProtoBuilding.ResourceId.Proto as ProtoResource;

            if (protoResource != null)
            {
                // Collection is available while the amount is below the cap, e.g. 900 of 1000
                // gives CollectColor and 1000 of 1000 gives CannotCollectColor.
                bool collectionAvailable = builderSim.GetResourceAmount(protoResource.ResourceType) < builderSim.GetResourceCap(protoResource.ResourceType);
                SpriteBackground.color = collectionAvailable ? CollectColor : CannotCollectColor;
            }
        }

        //fx
        BounceAnimator.enabled = SpriteBackground.color == CollectColor;
        BounceFX.SetGameObjectActive(SpriteBackground.color == CollectColor);

        // Outside the headquarters, the icon shows only for resource collectors that aren't
        // barracks, temple, garrison or spell tower and pass CheckAboveGuitarPickThreshhold.
        if (building.ProtoBuilding.Family is not "barracks" &&
            !building.ProtoBuilding.Family.Contains("temple") &&
            !building.ProtoBuilding.Family.Contains("garrison") &&
            !building.ProtoBuilding.Family.Contains("spell_tower") &&
            building.IsResourceCollector &&
            _building.CheckAboveGuitarPickThreshhold())
        {
            visible = true;
        }

        if (Building.ProtoUnit.Tags[ProtoUnitTag.Headquarters])
        {
            visible = GiftManagerUX.Instance.UnclaimedGiftCount > 0;
            if (gameObject.activeSelf != visible)
            {
                gameObject.SetActive(visible);
            }
        }
        else
        {
            // The selected building hides its icon. Garrison and spell tower fall to the else
            // branch instead, where visible is still false from the check above.
            if (!Building.ProtoBuilding.Family.Contains("garrison") &&
                !Building.ProtoBuilding.Family.Contains("spell_tower") &&
                (Building.ParentBuilderUX.mSelectedObject == Building || Building.SimObject == null))
            {
                visible = false;
                if (gameObject.activeSelf)
                {
                    gameObject.SetActive(false);
                }
            }
            else
            {
                UpdatePosition();
                if (gameObject.activeSelf != visible)
                {
                    gameObject.SetActive(visible);
                }
            }
        }

        if (visible)
        {
            UpdatePosition();
        }
    }

    public void OnClick()
    {
        if (Building.ProtoUnit.Tags[ProtoUnitTag.Headquarters])
        { //for gifts
            UIManager.Instance.PushDialog<GiftHubDialog>();
        }
    }
}
