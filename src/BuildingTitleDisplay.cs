/*
 * Shows a building's card name as a floating screen-space title that follows the building.
 * SetBuilding binds the building and terrain, places the label, takes the title from the
 * associated proto card and clears the subtext. LateUpdate then repositions the label each frame
 * and, while ambient debug is on, appends the remaining task seconds.
 */
using System;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.UX.RTS;
using TMPro;
using UnityEngine;
using UnityEngine.UI;




public class BuildingTitleDisplay : MonoBehaviour {

    public TextMeshProUGUI[] TitleTexts;
    public Text Subtext;

    public RTSBuilderObjectUX Building { get { return _building; } }
    private RTSBuilderObjectUX _building;

    private BuilderTerrain _terrain;

    /// <summary>
    /// Base title is kept apart so the debug timer suffix can be added and removed without piling
    /// up.
    /// </summary>
    private string _title;


    public void UpdatePosition() {
        if (_terrain == null || _terrain.ActiveCamera == null ||
            _building == null || _building.Visual == null || _building.Visual.transform == null) return;

        float scale = _terrain.ActiveCamera.GetComponent<CameraControl>().GetCurrentScale();
        // A non-empty subtext raises the label from 160 to 220 above the building.
        float verticalOffset = String.IsNullOrEmpty(Subtext.text) ? 160f : 220f;

        Vector3 position = UIHelpers.PositionOffsetFromWorldObject(_terrain.ActiveCamera, _building.Visual, transform, new Vector3(0f, verticalOffset));

        (transform as RectTransform).position = position;

        // The label scale follows CameraControl's current scale.
        gameObject.transform.localScale = new Vector3(scale, scale, scale);
    }

    public void SetBuilding(RTSBuilderObjectUX building_, BuilderTerrain terrain_) {
        _building = building_;
        _terrain = terrain_;
        UpdatePosition();

        // Proto must be a ProtoBuilding, or this cast throws.
        ProtoBuilding proto = (ProtoBuilding)_building.Proto;

        ProtoCard pc = proto.AssociatedProtoCard;
        if (pc != null) {
            _title = pc.ProtoUx.FriendlyName;
        }
        else {
            _title = string.Empty;
        }

        SetTitle(_title);
        SetSubtext(string.Empty);
    }

    private void SetTitle(string txt) {
        for (int i = 0; i < TitleTexts.Length; i++) {
            UIHelperExtensions.SetText(TitleTexts[i], txt);
        }
    }

    public void SetSubtext(string txt) {
        if (Subtext != null) {
            Subtext.text = txt;
        }
    }




    private void Start() {
    }

    private void LateUpdate() {
        if (BuilderOverlay.sAmbientDebug) {
            if (_building != null && _building.SimObject != null && ((RTSBuilderObject)_building.SimObject).Task != EVVONEX.PELMEVEL.RTS.RTSBuildingTask.Idle) {
                RTSBuilderObject builder = _building.SimObject as RTSBuilderObject;

                int time = 0;
                
                // Remaining task time becomes whole seconds, so the title reads like "Title
                // (12s)".
                time = builder.TaskTimeRemaining.ToFixedPointNumber().ToInt();

                SetTitle(_title + " (" + time + "s)");

            } else {
                // An idle task restores the plain title, dropping any earlier timer suffix.
                SetTitle(_title);
            }
            
        }

        // Runs after Update each frame, so the label tracks the latest camera and building
        // positions.
        UpdatePosition();
    }

}
