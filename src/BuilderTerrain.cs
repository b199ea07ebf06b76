using EVVONEX.Core.Math;
using UnityEngine;

/// <summary>
/// The world a view mode shows: the terrain with its placement grid, the camera looking at it and
/// that camera's control, the lights and skybox, the ambient spawns on the road patches and the
/// battle's deployment outlines. Converts between sim grid positions (x, y) and the terrain's
/// space, where a sim unit is Grid.CellSize world units along x and z.
/// </summary>
public class BuilderTerrain : MonoBehaviour
{
    /// <summary>
    /// World units per sim unit when the terrain has no grid visual.
    /// </summary>
    public const float DefaultSimUnitsToWorldUnits = 2f;

    public BuilderGridVisual Grid;
    public GameObject CameraGroundTransform;
    public Light ActiveLight;
    public GameObject FillLight;
    public GameObject skybox;
    public RoadPatchManagerUX RoadPatchManager;

    /// <summary>
    /// Parent of the deployment slot markers, shown while cards are being deployed.
    /// </summary>
    public GameObject DeploymentSlotsGO;
    public GameObject DeploymentRectPrefab;
    public GameObject DeploymentRectOutlineUpPrefab;
    public GameObject DeploymentRectOutlineDownPrefab;
    public GameObject DeploymentRectOutlineLeftPrefab;
    public GameObject DeploymentRectOutlineRightPrefab;
    public GameObject DeploymentRectOutlineCornerPrefab;

    private Camera mActiveCamera;
    private CameraControl mActiveCameraControl;
    private readonly DeploymentUXManager mDeploymentUX = new DeploymentUXManager();

    /// <summary>
    /// The camera the world is seen through.
    /// </summary>
    public Camera ActiveCamera
    {
        get { return mActiveCamera; }
    }

    /// <summary>
    /// The control driving ActiveCamera.
    /// </summary>
    public CameraControl ActiveCameraControl
    {
        get { return mActiveCameraControl; }
    }

    /// <summary>
    /// The outlines of the cells where cards may be deployed.
    /// </summary>
    public DeploymentUXManager DeploymentUX
    {
        get { return mDeploymentUX; }
    }

    public float SimUnitsToWorldUnitsScale1D
    {
        get { return Grid != null ? Grid.SimUnitsToWorldUnitsScale1D : DefaultSimUnitsToWorldUnits; }
    }

    /// <summary>
    /// Readies the terrain once it is active: its grid visual (added when the terrain has none)
    /// and, unless one is already set, a camera from its children or the main camera.
    /// </summary>
    public void Initialize()
    {
        if (Grid == null)
        {
            Grid = GetComponentInChildren<BuilderGridVisual>();
            if (Grid == null)
            {
                Grid = gameObject.AddComponent<BuilderGridVisual>();
            }
        }

        if (RoadPatchManager == null)
        {
            RoadPatchManager = GetComponentInChildren<RoadPatchManagerUX>();
            if (RoadPatchManager == null)
            {
                RoadPatchManager = gameObject.AddComponent<RoadPatchManagerUX>();
            }
        }

        if (mActiveCamera == null)
        {
            Camera camera = GetComponentInChildren<Camera>();
            if (camera == null)
            {
                camera = Camera.main;
            }
            if (camera != null)
            {
                SwitchActiveCamera(camera);
            }
        }

        if (DeploymentSlotsGO != null)
        {
            DeploymentSlotsGO.SetActive(false);
        }
    }

    /// <summary>
    /// Sees the world through another camera from now on; the camera gets a CameraControl if it
    /// has none, with its ground at the terrain's height.
    /// </summary>
    public void SwitchActiveCamera(Camera camera)
    {
        mActiveCamera = camera;
        mActiveCameraControl = null;
        if (camera == null)
        {
            return;
        }

        mActiveCameraControl = camera.GetComponent<CameraControl>();
        if (mActiveCameraControl == null)
        {
            mActiveCameraControl = camera.gameObject.AddComponent<CameraControl>();
        }
        mActiveCameraControl.GroundHeight = CameraGroundTransform != null ? CameraGroundTransform.transform.position.y : transform.position.y;
    }

    /// <summary>
    /// Takes down what the terrain put in the world before it is destroyed: deployment outlines,
    /// grid highlights and states, ambient spawns; and lets go of the camera.
    /// </summary>
    public void CleanUp()
    {
        mDeploymentUX.ClearDeployment();
        if (Grid != null)
        {
            Grid.ClearCellColors();
            Grid.ClearCellStates();
        }
        if (RoadPatchManager != null)
        {
            RoadPatchManager.Clear();
        }
        mActiveCamera = null;
        mActiveCameraControl = null;
    }

    #region Grid and world positions

    /// <summary>
    /// The terrain-space point of a sim position, on the ground (y = 0).
    /// </summary>
    public Vector3 GridToLocalPosition(float x, float y)
    {
        float scale = SimUnitsToWorldUnitsScale1D;
        return new Vector3(x * scale, 0f, y * scale);
    }

    public Vector3 GridToLocalPosition(Vector2 position)
    {
        return GridToLocalPosition(position.x, position.y);
    }

    /// <summary>
    /// The world point of a sim position, on the terrain's ground.
    /// </summary>
    public Vector3 GridToWorldPosition(float x, float y)
    {
        return transform.TransformPoint(GridToLocalPosition(x, y));
    }

    public Vector3 GridToWorldPosition(FVector2 position)
    {
        return GridToWorldPosition(position.x.ToFloat(), position.y.ToFloat());
    }

    /// <summary>
    /// A world point in grid terms: x and z are the sim position (x, y), y is the height above
    /// the terrain in world units, as GridToLocalPosition leaves heights.
    /// </summary>
    public Vector3 WorldToGridPosition(Vector3 world)
    {
        Vector3 local = transform.InverseTransformPoint(world);
        float scale = SimUnitsToWorldUnitsScale1D;
        return new Vector3(local.x / scale, local.y, local.z / scale);
    }

    /// <summary>
    /// The grid cell a world point lies over.
    /// </summary>
    public void WorldToGridPosition(Vector3 world, out Vec2i16 cell)
    {
        Vector3 grid = WorldToGridPosition(world);
        cell = new Vec2i16((int)System.Math.Floor(grid.x), (int)System.Math.Floor(grid.z));
    }

    #endregion
}
