using UnityEngine;
using UnityEngine.UI;
using EVVONEX.PELMEVEL.RTS;
using TMPro;

/// <summary>
/// Screen marker above a harvestable map object, showing the remaining harvest time while builders
/// work on it.
/// </summary>
public class HarvestableIndicator : MonoBehaviour {
    public Text TimeLeft;
    public Transform BuilderPanel;
    public GameObject BuilderIcon;

    bool mSetNumberOfIcons = false;
    RectTransform mRectTransform;
    RoadPatchManagerUX.AmbientSpawn mHarvestable;
    BuilderTerrain mTerrain;
    RTSBuilderSim mSimulation;

    public void UpdatePosition()
    {
        if(mTerrain == null || mTerrain.ActiveCamera == null || mHarvestable == null || mHarvestable.GO == null || mHarvestable.GO.transform == null) {
            return;
        }
        float scale = mTerrain.ActiveCameraControl.GetCurrentScale();
        // Placed 100 units above the object's screen position and scaled with the camera zoom.
        Vector3 position = UIHelpers.PositionOffsetFromGameObject(mTerrain.ActiveCamera, mHarvestable.GO, this.transform, new Vector3(0, 100));

        mRectTransform.position = position;
        gameObject.transform.localScale = new Vector3(scale, scale, scale);
    }

    void OnDestroy() {
        mHarvestable = null;
        mTerrain = null;
    }
    public void SetHarvestable(RoadPatchManagerUX.AmbientSpawn harvestable, BuilderTerrain terrain, RTSBuilderSim sim)
    {
        mRectTransform = GetComponent<RectTransform>();
        mHarvestable = harvestable;
        mTerrain = terrain;
        TimeLeft.gameObject.SetActive(true);
        UpdatePosition();
        // UpdatePosition does not use the simulation, so setting it after the position update is
        // harmless; LateUpdate needs it set.
        mSimulation = sim;
    }

    void LateUpdate()
    {
        if(mHarvestable == null) {
            gameObject.SetActive(false);
            return;
        }

        AmbientObjectInstance instance;
        // A missing entry means the object is gone, which means the harvest is finished.
        if(!mSimulation.AmbientManager.AmbientObjects.TryGetValue(mHarvestable.Handle, out instance)) {
            gameObject.SetActive(false);
            // Harvest is done.
            return;
        }
        bool isBeingHarvested = instance.BeingHarvested;
        // Make sure that we only show icons for things that are actually being harvested.
        gameObject.SetActive(isBeingHarvested);
        // If it is being harvested, update things
        if (isBeingHarvested) {
            System.TimeSpan timeLeft = instance.ExpireTime - mSimulation.Now;
            // The timer can reach zero a frame before the object is removed, so a non-positive
            // time hides the marker rather than showing a negative time.
            if(timeLeft.TotalMilliseconds > 0) {
                TimeLeft.text = UIHelpers.ToTimeString(timeLeft);
            } else {
                isBeingHarvested = false;
                gameObject.SetActive(false);
            }
        }
        // Do setup of builder icons here instead of in SetHarvestable (because we have to get which builders are working on it
        // from the AmbientObjectInstance).
        if (isBeingHarvested && !mSetNumberOfIcons) {
            
            mSetNumberOfIcons = true;
        }

        // Update our position
        if (isBeingHarvested) {
            UpdatePosition();
        }
    }
}
