/*
 * Floats a gold and wood cost label over an expansion blocker in the builder terrain. SetBuilding
 * binds the object and terrain, places the label and fills in the costs. PublicUpdate decides
 * visibility, and LateUpdate repositions the label each frame while it is visible. Once the object
 * is no longer a blocker or its expansion has been cleared, the indicator destroys itself.
 */
using EVVONEX.Anvil;
using EVVONEX.PELMEVEL;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using UnityEngine;

public class ExpansionCostIndicator : MonoBehaviour
{
    private RectTransform            _rectTransform;
    private RTSBuilderObjectUX _object;
    private BuilderTerrain _terrain;
    
    private bool _visible = false;
    
    public CostText WoodCost;
    public CostText GoldCost;

    public void UpdatePosition()
    {
        if (!_visible || _terrain == null || _terrain.ActiveCamera == null || _object == null ||
            _object.Visual == null || _object.Visual.transform == null ||
            transform.parent == null)
        {
            return;
        }

        var position = Vector3.zero;
        Vector3 viewPos = _terrain.ActiveCamera.WorldToViewportPoint(_object.GetVisualPosition());
        // Viewport coordinates (0..1) are scaled by the sizeDelta of the rect three parents up and
        // shifted by its pivot. With 1920x1080, pivot 0.5 and viewport (0.25, 0.5), the anchored
        // position is (-480, 0).
        var canvasRect = transform.parent.parent.parent.GetComponent<RectTransform>();
        viewPos.x *= canvasRect.sizeDelta.x;
        viewPos.y *= canvasRect.sizeDelta.y;
        viewPos.x -= canvasRect.sizeDelta.x * canvasRect.pivot.x;
        viewPos.y -= canvasRect.sizeDelta.y * canvasRect.pivot.y;
        position = viewPos;
        
        _rectTransform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
        _rectTransform.anchoredPosition = position;
        // Z is zeroed after anchoring so the label stays on the canvas plane.
        _rectTransform.localPosition = new Vector3(_rectTransform.localPosition.x, _rectTransform.localPosition.y, 0);
    }
    
    void OnDestroy()
    {
        _object = null;
        _terrain = null;
    }

    public void SetBuilding(RTSBuilderObjectUX building, BuilderTerrain terrain)
    {
        _rectTransform = transform as RectTransform;
        _object = building;
        _terrain = terrain;
        UpdatePosition();
        RefreshExpansionCosts();
    }

    public void RefreshExpansionCosts()
    {
        var protoData = ((RTSBuilderObject) _object.SimObject).ExpansionTier.Proto as ProtoExpansionPriceTier;
        GoldCost.Setup(RTSResource.gold, protoData.GoldCost);        
        WoodCost.Setup(RTSResource.wood, protoData.WoodCost);        
    }
    
    public void	PublicUpdate(RTSBuildModeUX buildMode)
    {	
        UpdateVisibility(buildMode);
    }
    
    private void LateUpdate()
    {
        if (_visible)
        {
            UpdatePosition();
        }
    }

    void UpdateVisibility(RTSBuildModeUX buildMode)
    {
        if (_object == null)
        {
            return;
        }

        var simObject = _object.SimObject as RTSBuilderObject;

        _visible = false;
        if (simObject == null)
        { 
            gameObject.SetActive (false);
            _visible = false;
            return;
        }          

        if (simObject != null)
        {
            // Non-blockers, and blockers whose grid id is in ClearedExpansionIds, need no label.
            // The indicator drops its object so later calls return early, then destroys itself.
            if (!simObject.IsExpansionBlocker ||
                Anvil.BuilderSim.ClearedExpansionIds.Contains(
                    ProtoExpansionPriceTier.CoordinateToId(simObject.Position,
                        Anvil.BuilderSim.Grid)))
            {
                gameObject.SetActive(false);
                _object = null;
                transform.SetParent(null);
                Destroy(gameObject);					
                return;
            }

            // Stays shown only if the expansion is on the fringe, its tier's temple level has been
            // reached and the cleared count is below ExpansionLimit. With a limit of 3 and 3
            // cleared, it hides.
            _visible = true;
        
            if (!simObject.ExpansionData.IsFringeExpansion)
            {
                _visible = false;				
            }			

            if (((ProtoExpansionPriceTier)simObject.ExpansionTier.Proto).TempleLevelUnlocked >
                Anvil.BuilderSim.GetTempleLevel())
            {
                _visible = false;
            }

            ProtoTempleLevel protoTempleLevel = Anvil.BuilderSim.GetProtoTempleLevel();
            if (Anvil.BuilderSim.ClearedExpansionIds.Count >=
                protoTempleLevel.ExpansionLimit)
            {
                _visible = false;
            }			
        }
        
        if (gameObject.activeInHierarchy != _visible)
        {
            gameObject.SetActive(_visible);
        }

        if (_visible)
        {
            GoldCost.Refresh();
            WoodCost.Refresh();

            // Called directly to place the label at once instead of waiting for this frame's
            // LateUpdate.
            LateUpdate();
        }

        // Wall editing hides the label last, overriding the result above while _visible stays set.
        if (buildMode.EditWalls)
        {
            gameObject.SetActive(false);
        }		
    }
}
