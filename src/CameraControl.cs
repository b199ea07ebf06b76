using EVVONEX.UX.RTS;
using UnityEngine;

/// <summary>
/// Drives the world camera it sits on as a rig around a focus point on the ground: the camera looks
/// down at Pitch degrees from Distance away, turned by the heading. Zoom is the field of view,
/// MinimumFOV (close, zoom 0) to MaximumFOV (wide, zoom 1). Pans, heading turns and zoom changes
/// move with the frame time in Update; a one-finger drag pans when the press was allowed.
/// </summary>
public class CameraControl : MonoBehaviour
{
    public float MinimumFOV = 30f;
    public float MaximumFOV = 60f;
    public float DefaultZoomPercent = 0.5f;
    public float Pitch = 50f;
    public float Distance = 100f;

    /// <summary>
    /// Height of the ground plane the focus point and the viewport rays are taken on.
    /// </summary>
    public float GroundHeight;

    /// <summary>
    /// Indicator scale at MinimumFOV; wider views scale indicators down with the apparent size of
    /// the world.
    /// </summary>
    public float MaximumIndicatorScale = 1f;

    /// <summary>
    /// 0 is fully zoomed in, 1 fully out. Update turns a change of it into the field of view.
    /// </summary>
    public float mZoomPercent = 0.5f;

    /// <summary>
    /// The zoom Update last applied; setting it to mZoomPercent keeps a field of view set directly
    /// from being overwritten.
    /// </summary>
    public float mLastZoomPercent = 0.5f;

    /// <summary>
    /// The field of view shown now.
    /// </summary>
    public float CurrentFOV = 45f;

    /// <summary>
    /// Degrees added to the heading, for views turned from the town's usual one.
    /// </summary>
    public float HeadingOffset;

    public Light PointLight;

    /// <summary>
    /// True while a scripted camera move plays; drags are ignored then.
    /// </summary>
    public bool CutsceneHappening;

    private Camera mCamera;
    private Vector3 mFocus;
    private Vector3 mHomeFocus;
    private float mHeading;

    private bool mPanning;
    private Vector3 mPanFrom;
    private Vector3 mPanTo;
    private float mPanZoomFrom;
    private float mPanZoomTo;
    private float mPanTime;
    private float mPanDuration;

    private bool mTurning;
    private float mHeadingFrom;
    private float mHeadingTo;
    private float mTurnTime;
    private float mTurnDuration;

    private int mPressAllowedFrame = -10;
    private bool mDragging;
    private Vector3 mDragGroundStart;

    private void Awake()
    {
        mCamera = GetComponent<Camera>();
        mFocus = ViewportToGroundWorldPosition(new Vector3(0.5f, 0.5f));
        mHomeFocus = mFocus;
        mHeading = transform.eulerAngles.y - HeadingOffset;
        SetFOV(Mathf.Lerp(MinimumFOV, MaximumFOV, mZoomPercent));
        mLastZoomPercent = mZoomPercent;
    }

    #region Zoom

    /// <summary>
    /// The scale for screen indicators over world objects: MaximumIndicatorScale at MinimumFOV,
    /// smaller as the view widens (half as large when the view spans twice the width).
    /// </summary>
    public float GetCurrentScale()
    {
        float closest = (float)System.Math.Tan(MinimumFOV * 0.5f * Mathf.Deg2Rad);
        float now = (float)System.Math.Tan(CurrentFOV * 0.5f * Mathf.Deg2Rad);
        if (now <= 0f)
        {
            return MaximumIndicatorScale;
        }
        return MaximumIndicatorScale * closest / now;
    }

    /// <summary>
    /// The zoom percent: 0 fully in, 1 fully out.
    /// </summary>
    public float GetCurrentZoom()
    {
        return mZoomPercent;
    }

    /// <summary>
    /// Shows the given field of view on the camera.
    /// </summary>
    public void SetFOV(float fov)
    {
        CurrentFOV = fov;
        if (mCamera != null)
        {
            mCamera.fieldOfView = fov;
        }
    }

    /// <summary>
    /// Back to the default zoom and the focus the camera started with, at once.
    /// </summary>
    public void ResetZoomAndPosition()
    {
        mPanning = false;
        mDragging = false;
        mZoomPercent = DefaultZoomPercent;
        mFocus = mHomeFocus;
        ApplyRig();
    }

    #endregion

    #region Heading

    /// <summary>
    /// Turns the camera to the heading (degrees about the vertical, HeadingOffset added) over
    /// time seconds; 0 turns at once.
    /// </summary>
    public void SetHeading(float heading, float time)
    {
        if (time <= 0f)
        {
            mTurning = false;
            mHeading = heading;
            ApplyRig();
            return;
        }

        mTurning = true;
        mHeadingFrom = mHeading;
        mHeadingTo = heading;
        mTurnTime = 0f;
        mTurnDuration = time;
    }

    #endregion

    #region Pans

    /// <summary>
    /// Moves the view over time seconds so that the ground point shows at (xPercent, yPercent) of
    /// the viewport (0.5, 0.5 is the centre); zoomIn ends fully zoomed in, zoomOut fully out.
    /// </summary>
    public void PanTo(Vector3 position, float time, bool zoomIn, bool zoomOut, float xPercent, float yPercent)
    {
        Vector3 offset = ViewportToGroundWorldPosition(new Vector3(xPercent, yPercent)) - ViewportToGroundWorldPosition(new Vector3(0.5f, 0.5f));
        offset.y = 0f;
        Vector3 focus = position - offset;
        focus.y = GroundHeight;

        float zoom = mZoomPercent;
        if (zoomIn)
        {
            zoom = 0f;
        }
        else if (zoomOut)
        {
            zoom = 1f;
        }

        StartPan(focus, zoom, time);
    }

    /// <summary>
    /// Centres the view on a world object. The pan takes time seconds, or tweenTime when time is
    /// 0, and never less than minDuration. focusOnObject centres on the object itself (at its
    /// height) and zooms fully in; otherwise the ground under it is centred at the present zoom.
    /// Unless animateBelowTerrain, the focus is kept from going under the ground.
    /// </summary>
    public void PanToBuilding(RTSBaseObjectUX building, float time, bool focusOnObject, bool animateBelowTerrain, float minDuration, float tweenTime)
    {
        if (building == null)
        {
            return;
        }

        Vector3 focus = building.GetVisualPosition();
        if (!focusOnObject)
        {
            focus.y = GroundHeight;
        }
        if (!animateBelowTerrain && focus.y < GroundHeight)
        {
            focus.y = GroundHeight;
        }

        float duration = time > 0f ? time : tweenTime;
        if (duration < minDuration)
        {
            duration = minDuration;
        }

        StartPan(focus, focusOnObject ? 0f : mZoomPercent, duration);
    }

    /// <summary>
    /// Moves the view over time seconds so that a world object shows at panOffsetPercentY of the
    /// viewport's height, centred across; with useRTSBuilderCenterOffset the ground under it is
    /// used, else the object itself. Unless preserveScale, the view ends at zoomPercent.
    /// </summary>
    public void PanToBuilding(RTSBaseObjectUX building, float zoomPercent, bool useRTSBuilderCenterOffset, float time, bool preserveScale, float panOffsetPercentY)
    {
        if (building == null)
        {
            return;
        }

        Vector3 target = building.GetVisualPosition();
        if (useRTSBuilderCenterOffset)
        {
            target.y = GroundHeight;
        }

        Vector3 offset = ViewportToGroundWorldPosition(new Vector3(0.5f, panOffsetPercentY)) - ViewportToGroundWorldPosition(new Vector3(0.5f, 0.5f));
        offset.y = 0f;
        StartPan(target - offset, preserveScale ? mZoomPercent : Mathf.Clamp01(zoomPercent), time);
    }

    private void StartPan(Vector3 focus, float zoom, float duration)
    {
        mDragging = false;
        if (duration <= 0f)
        {
            mPanning = false;
            mFocus = focus;
            mZoomPercent = zoom;
            ApplyRig();
            return;
        }

        mPanning = true;
        mPanFrom = mFocus;
        mPanTo = focus;
        mPanZoomFrom = mZoomPercent;
        mPanZoomTo = zoom;
        mPanTime = 0f;
        mPanDuration = duration;
    }

    #endregion

    #region Ground

    /// <summary>
    /// Where the ray through a viewport point (0..1 across the view) meets the ground plane; the
    /// focus point when the ray does not come down to the ground.
    /// </summary>
    public Vector3 ViewportToGroundWorldPosition(Vector3 viewport)
    {
        if (mCamera == null)
        {
            mCamera = GetComponent<Camera>();
        }
        if (mCamera == null)
        {
            return mFocus;
        }

        Vector3 origin = mCamera.transform.position;
        Vector3 through = mCamera.ScreenToWorldPoint(new Vector3(viewport.x * Screen.width, viewport.y * Screen.height, 1f));
        Vector3 direction = through - origin;
        if (direction.y >= -0.0001f)
        {
            return mFocus;
        }

        float t = (GroundHeight - origin.y) / direction.y;
        return origin + direction * t;
    }

    #endregion

    #region Input

    /// <summary>
    /// Lets a touch that starts this frame drag the camera; screens call it for presses that reach
    /// the world rather than their own controls.
    /// </summary>
    public void AllowPressThisFrame()
    {
        mPressAllowedFrame = Time.frameCount;
    }

    /// <summary>
    /// Follows a one-finger drag; true when it moved the focus.
    /// </summary>
    private bool UpdateDrag()
    {
        if (CutsceneHappening || Input.touchCount != 1)
        {
            mDragging = false;
            return false;
        }

        Touch touch = Input.GetTouch(0);
        Vector3 viewport = new Vector3(touch.position.x / Screen.width, touch.position.y / Screen.height);
        if (touch.phase == TouchPhase.Began)
        {
            // A press given to this frame or the one before (the screens may see it first) counts.
            mDragging = Time.frameCount - mPressAllowedFrame <= 1;
            if (mDragging)
            {
                mPanning = false;
                mDragGroundStart = ViewportToGroundWorldPosition(viewport);
            }
        }
        else if (mDragging && touch.phase == TouchPhase.Moved)
        {
            // Keeps the ground point under the finger where it was grabbed.
            Vector3 now = ViewportToGroundWorldPosition(viewport);
            Vector3 move = mDragGroundStart - now;
            move.y = 0f;
            mFocus += move;
            return true;
        }
        else if (touch.phase != TouchPhase.Moved && touch.phase != TouchPhase.Began)
        {
            mDragging = false;
        }
        return false;
    }

    #endregion

    private void Update()
    {
        float dt = Time.deltaTime;

        // The camera is placed only when the rig moved, so other scripts (shakes) may move it in
        // between.
        bool moved = mPanning || mTurning;
        if (mPanning)
        {
            mPanTime += dt;
            float t = Mathf.Clamp01(mPanTime / mPanDuration);
            float eased = t * t * (3f - 2f * t);
            mFocus = Vector3.Lerp(mPanFrom, mPanTo, eased);
            mZoomPercent = Mathf.Lerp(mPanZoomFrom, mPanZoomTo, eased);
            if (t >= 1f)
            {
                mPanning = false;
            }
        }

        if (mTurning)
        {
            mTurnTime += dt;
            float t = Mathf.Clamp01(mTurnTime / mTurnDuration);
            mHeading = Mathf.LerpAngle(mHeadingFrom, mHeadingTo, t);
            if (t >= 1f)
            {
                mTurning = false;
            }
        }

        moved |= UpdateDrag();

        if (mZoomPercent != mLastZoomPercent)
        {
            mZoomPercent = Mathf.Clamp01(mZoomPercent);
            SetFOV(Mathf.Lerp(MinimumFOV, MaximumFOV, mZoomPercent));
            mLastZoomPercent = mZoomPercent;
        }

        if (moved)
        {
            ApplyRig();
        }
    }

    /// <summary>
    /// Places the camera Distance back from the focus along its view direction.
    /// </summary>
    private void ApplyRig()
    {
        Quaternion rotation = Quaternion.Euler(Pitch, mHeading + HeadingOffset, 0f);
        transform.rotation = rotation;
        transform.position = mFocus - rotation * Vector3.forward * Distance;
    }
}
