/*
 * Shows a countdown over a building while it is constructing, clearing, upgrading or repairing,
 * and over any guild-family building. Each LateUpdate reads the task and remaining time, hides the
 * indicator when the sim object is gone or the time has run out, and otherwise sets the text and
 * position. SetBuilding must run before the first LateUpdate, which reads mBuilding.SimObject
 * directly.
 */
using System;
using TMPro;
using EVVONEX;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.UX.RTS;
using UnityEngine;

public class BuildingIsBuildingIndicator : MonoBehaviour
{
    public TextMeshProUGUI TimeLeft;
    public Transform BuilderPanel;
    public GameObject BuilderIcon;
    public GameObject SoldierIcon;

    bool mSetNumberOfIcons = false;

    private RectTransform mRectTransform;
    private RTSBuilderObjectUX mBuilding;
    private BuilderTerrain mTerrain;

    public void UpdatePosition()
    {
        if (mTerrain == null ||
            mTerrain.ActiveCamera == null ||
            mBuilding == null ||
            mBuilding.Visual == null ||
            mBuilding.Visual.transform == null)
        {
            return;
        }

        RTSBuilderObject building = mBuilding.SimObject as RTSBuilderObject;
        // The camera control's current scale is applied uniformly to the indicator below.
        float scale = mTerrain.ActiveCameraControl.GetCurrentScale();

        Vector3 position;

        //Recruiting progress bar is taller than the clearing icon so they need to rise while recruiting
        if(building != null && building.IsClearable)
        {
            // Clearable objects get a 50-unit upward offset from the projected visual; everything
            // else gets 100.
            position = UIHelpers.PositionOffsetFromWorldObject(mTerrain.ActiveCamera, mBuilding.Visual, transform, new(0, 50));
        }
        else
        {
            position = UIHelpers.PositionOffsetFromWorldObject(mTerrain.ActiveCamera, mBuilding.Visual, transform, new(0, 100));
        }

        mRectTransform.position = position;
        gameObject.transform.localScale = new Vector3(scale, scale, scale);
    }

    void OnDestroy()
    {
        mBuilding = null;
        mTerrain = null;
    }

    public void SetBuilding(RTSBuilderObjectUX building, BuilderTerrain terrain)
    {
        mRectTransform = GetComponent<RectTransform>();
        mBuilding = building;
        mTerrain = terrain;

        TimeLeft.gameObject.SetActive(true);

        UpdatePosition();
    }

    void LateUpdate()
    {
        RTSBuilderObject building = mBuilding.SimObject as RTSBuilderObject;

        bool visible = false;

        if(building == null)
        {
            gameObject.SetActive(false);
            visible = false;
            return;
        }

        if (building != null)
        {
            if (building.Task == RTSBuildingTask.Constructing ||
                building.Task == RTSBuildingTask.Clearing ||
                building.Task == RTSBuildingTask.UpgradingBuilding ||
                building.Task == RTSBuildingTask.Repairing)
            {
                visible = true;
            }
            else if(building.ProtoBuilding.Family.Contains("guild"))
            {
                visible = true;
            }
            else
            {
                visible = false;
            }
        }

        // Deactivating here also stops Unity from calling LateUpdate on this object, so once
        // hidden the indicator reappears only if something else reactivates it.
        gameObject.SetActive(visible);
        if (visible)
        {
            TimeSpan timeRemaining = building.TaskTimeRemaining;
            // Zero or negative time hides it, so a guild building shows only while its task time
            // is positive.
            if (timeRemaining.TotalMilliseconds > 0)
            {
                UIHelperExtensions.SetText(TimeLeft, UIHelpers.ToTimeString(timeRemaining));
            }
            else
            {
                visible = false;
                gameObject.SetActive(false);
            }
        }

        if (visible && !mSetNumberOfIcons)
        {
            mSetNumberOfIcons = true;
        }

        if (visible)
        {
            UpdatePosition();
        }
    }
}
