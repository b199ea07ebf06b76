using UnityEngine;

/// <summary>
/// A dialog with its own 3-D scene, seen through its own camera (the first one among its children);
/// its canvas is drawn by that camera so the 3-D objects and the UI share one view.
/// </summary>
public class DialogBaseWorld : DialogBase
{
    private Camera mCamera;

    /// <summary>The camera that renders this dialog's scene.</summary>
    public Camera Camera
    {
        get
        {
            if (mCamera == null)
            {
                mCamera = GetComponentInChildren<Camera>(true);
            }
            return mCamera;
        }
    }

    protected override void Start()
    {
        base.Start();

        Canvas canvas = GetComponent<Canvas>();
        if (canvas != null && Camera != null)
        {
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = Camera;
        }
    }
}
