/*
 * Builds and caches the main camera and the world-map camera, picking their prefabs from a
 * developer setting stored in PlayerPrefs. Setup must run before either static camera field is
 * read. Once both cameras exist, Setup returns early; if only one is missing, it creates just that
 * one. For any setting other than 0, each newly created camera takes its post-processing and SSAO
 * values from a throwaway DefaultCam instance. Cleanup only drops the cached references, so a
 * later Setup call creates both cameras again.
 */
using EVVONEX.PELMEVEL.RTS;
using UnityEngine;

public class BFRenderMode
{
    public enum RenderingMode
    {
        Full,
        NoResIndependence,
        LowEnd,
    }
    
    /// <summary>
    /// Set by Setup from the stored integer by a plain cast, so 0, 1 and 2 map to Full,
    /// NoResIndependence and LowEnd in declaration order.
    /// </summary>
    public static RenderingMode mMode;
    public static GameObject mCameraPrefabObj;
    public static GameObject mWorldMapCameraPrefabObj;

    /// <summary>
    /// Clears the cached references so that the next Setup call loads and instantiates both cameras
    /// again.
    /// </summary>
    public static void Cleanup() 
    {
        mCameraPrefabObj = null;
        mWorldMapCameraPrefabObj = null;
    }

    public static void Setup()
    {
        // only set up camera prefabs once
        if(mCameraPrefabObj != null && mWorldMapCameraPrefabObj != null)
        {
            return;
        }

        string cameraPrefabName;
        // A missing key reads as 0, which selects DefaultCam; 1 selects NormalResCam, and any
        // other value, negative ones included, selects AlternateCam.
        var renderMode = PlayerPrefs.GetInt("_dev_RenderingMode", 0);
        switch (renderMode)
        {
            case 0:
                cameraPrefabName = "DefaultCam";
                break;
            case 1:
                cameraPrefabName = "NormalResCam";
                break;
            default:
                cameraPrefabName = "AlternateCam";
                break;
        }

        mMode = (RenderingMode)renderMode;

        {
            // Each camera is checked on its own, so a camera that still exists is kept and only
            // the missing one is rebuilt.
            if(mCameraPrefabObj == null)
            {
                var cameraPrefab = Resources.Load(cameraPrefabName);
                mCameraPrefabObj = Object.Instantiate(cameraPrefab) as GameObject;
                // Non-default modes load their own prefab but take their tuning from DefaultCam,
                // so a temporary DefaultCam instance is created only to read its components.
                if(renderMode != 0)
                {
                    var defaultCamPrefab = Resources.Load("DefaultCam");
                    if (defaultCamPrefab != null)
                    {
                        var defaultCamObj = Object.Instantiate(defaultCamPrefab) as GameObject;
                        if (defaultCamObj != null)
                        {
                            PostProcessing defaultPostProcessing = defaultCamObj.GetComponentInChildren<PostProcessing>();
                            PostProcessing maxPostProcessing = mCameraPrefabObj.GetComponentInChildren<PostProcessing>();

                            if (defaultPostProcessing != null && maxPostProcessing != null)
                            {
                                maxPostProcessing.CopySettings(defaultPostProcessing);
                            }

                            SSAOBoss defaultSSAOBoss = defaultCamObj.GetComponentInChildren<SSAOBoss>();
                            SSAOBoss maxSSAOBoss = mCameraPrefabObj.GetComponentInChildren<SSAOBoss>();

                            if (defaultSSAOBoss != null && maxSSAOBoss != null)
                            {
                                // The SSAO values are copied field by field, so a field added to
                                // SSAOBoss is only carried over if it is also assigned here and in
                                // the world-map block below.
                                maxSSAOBoss.Samples = defaultSSAOBoss.Samples;
                                maxSSAOBoss.Downsampling = defaultSSAOBoss.Downsampling;
                                maxSSAOBoss.Radius = defaultSSAOBoss.Radius;
                                maxSSAOBoss.Intensity = defaultSSAOBoss.Intensity;
                                maxSSAOBoss.Distance = defaultSSAOBoss.Distance;
                                maxSSAOBoss.Bias = defaultSSAOBoss.Bias;
                                maxSSAOBoss.LumContribution = defaultSSAOBoss.LumContribution;
                                maxSSAOBoss.OcclusionColor = defaultSSAOBoss.OcclusionColor;
                                maxSSAOBoss.CutoffDistance = defaultSSAOBoss.CutoffDistance;
                                maxSSAOBoss.CutoffFalloff = defaultSSAOBoss.CutoffFalloff;
                                maxSSAOBoss.Blur = defaultSSAOBoss.Blur;
                                maxSSAOBoss.BlurDownsampling = defaultSSAOBoss.BlurDownsampling;
                            }
                            // Unity destroys the temporary camera at the end of the frame, so it
                            // exists briefly alongside the real camera.
                            Object.Destroy(defaultCamObj);
                        }
                    }
                }
            }
        }

        {
            if (mWorldMapCameraPrefabObj == null)
            {
                // The world-map prefab name is the chosen name with a prefix: for example, setting
                // 1 gives NormalResCam and WorldMapNormalResCam.
                string worldMapCameraPrefabName = $"WorldMap{cameraPrefabName}";
                var cameraPrefab = Resources.Load(worldMapCameraPrefabName);
                mWorldMapCameraPrefabObj = Object.Instantiate(cameraPrefab) as GameObject;
                if (renderMode != 0)
                {
                    var defaultCamPrefab = Resources.Load("DefaultCam");
                    if (defaultCamPrefab != null)
                    {
                        var defaultCamObj = Object.Instantiate(defaultCamPrefab) as GameObject;
                        if (defaultCamObj != null)
                        {
                            PostProcessing defaultPostProcessing = defaultCamObj.GetComponentInChildren<PostProcessing>();
                            PostProcessing maxPostProcessing = mWorldMapCameraPrefabObj.GetComponentInChildren<PostProcessing>();

                            if (defaultPostProcessing != null && maxPostProcessing != null)
                            {
                                maxPostProcessing.CopySettings(defaultPostProcessing);
                            }

                            SSAOBoss defaultSSAOBoss = defaultCamObj.GetComponentInChildren<SSAOBoss>();
                            SSAOBoss maxSSAOBoss = mWorldMapCameraPrefabObj.GetComponentInChildren<SSAOBoss>();

                            if (defaultSSAOBoss != null && maxSSAOBoss != null)
                            {
                                maxSSAOBoss.Samples = defaultSSAOBoss.Samples;
                                maxSSAOBoss.Downsampling = defaultSSAOBoss.Downsampling;
                                maxSSAOBoss.Radius = defaultSSAOBoss.Radius;
                                maxSSAOBoss.Intensity = defaultSSAOBoss.Intensity;
                                maxSSAOBoss.Distance = defaultSSAOBoss.Distance;
                                maxSSAOBoss.Bias = defaultSSAOBoss.Bias;
                                maxSSAOBoss.LumContribution = defaultSSAOBoss.LumContribution;
                                maxSSAOBoss.OcclusionColor = defaultSSAOBoss.OcclusionColor;
                                maxSSAOBoss.CutoffDistance = defaultSSAOBoss.CutoffDistance;
                                maxSSAOBoss.CutoffFalloff = defaultSSAOBoss.CutoffFalloff;
                                maxSSAOBoss.Blur = defaultSSAOBoss.Blur;
                                maxSSAOBoss.BlurDownsampling = defaultSSAOBoss.BlurDownsampling;
                            }
                            Object.Destroy(defaultCamObj);
                        }
                    }
                }

                // Links the world-map camera control to the first Light found under the camera
                // object, then deactivates the object so it stays hidden until something enables
                // it.
                mWorldMapCameraPrefabObj.GetComponentInChildren<CameraControl>().PointLight = mWorldMapCameraPrefabObj.GetComponentInChildren<Light>();
                mWorldMapCameraPrefabObj.SetActive(false);
            }
        }
    }
}
