/*
 * A pooled floating popup that shows text, an image or both, anchored to a world object, a fixed
 * world location or a UI-space point, and rises while it fades out. Settings arrive as a
 * FlyOffObject through CreateNewFlyoff or ResetData, and SendFlyOff must run after either one.
 * SendFlyOff places and scales the popup, then starts a LeanTween value tween that adds a rising
 * offset to StartingPos. Each LateUpdate clamps UI-space items to the parent, rescales to the
 * camera zoom and follows a moving anchor while keeping the offset already tweened. It also counts
 * down the delay and fly time, fades out over the second half and calls Deactivate when time runs
 * out or the anchor is lost. FlyOffManager reads Active and Finished to decide when to send and
 * recycle an instance.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using TMPro;
using EVVONEX.Anvil;

using EVVONEX.UX.RTS;

public class FlyOff : MonoBehaviour
{
    public TMP_FontAsset FontHeader;

    /// <summary>
    /// Selects which of MessageText and Image SendFlyOff turns on. Both are shown for textimage.
    /// </summary>
    public enum FlyOffType
    {
        textonly,
        imageonly,
        textimage,

    }

    /// <summary>
    /// Only header changes anything: it swaps MessageText to FontHeader. Body keeps whatever font
    /// the text already has, including a header font left from an earlier use.
    /// </summary>
    public enum FontType
    {
        body,
        header
    }

    /// <summary>
    /// Per-message settings, passed in as System.Object and cast, so any other type throws
    /// InvalidCastException. SendFlyOff and LateUpdate also rewrite StartingPos and worldLocation
    /// while the popup runs.
    /// </summary>
    public class FlyOffObject
    {
        public EVVONEX.Core.Localization.LocalizedString text;
        public RectTransform parent;
        public Vector3 StartingPos;
        public EVVONEX.UX.RTS.RTSBaseObjectUX worldObject;
        public Sprite itemImage;
        public FlyOffType type;
        public float delay;

        public bool DontDestroyWithParent;
        public bool uiSpace;
        public Vector3 worldLocation;
        public FontType fontType;

        public float sizeOfFlyOff = 1f;
        /// <summary>
        /// This is evaluated when the object is created, so a screen height of 1080 gives 135. The
        /// sign sets whether the popup rises or sinks.
        /// </summary>
        public float distanceToFly = UnityEngine.Screen.height / 8f;

        public Color color   = Color.white;
        /// <summary>
        /// Used as a duration in seconds, not a speed. It sets both the tween length and the
        /// countdown in mLengthToFly, so 2.5 means the flight ends after 2.5 seconds plus the
        /// delay.
        /// </summary>
        public float flySpeed = 2.5f;

        /// <summary>
        /// When true, the popup is placed through world-space position with a (0,70) offset helper.
        /// When false, it is placed through anchoredPosition in the parent's space, using the
        /// camera-space helper.
        /// </summary>
        public bool overlayItem = true;
    }

    public TextMeshProUGUI MessageText;
    public Image Image;
    private FlyOffObject mFly;

    private bool mActive;
    public bool Active { get { return mActive; } }

    /// <summary>
    /// Seconds left before the countdown starts. LateUpdate decrements it and clamps it at zero,
    /// and the tween uses the same value through setDelay.
    /// </summary>
    private float mDelay = 0f;

    private bool mFinished = false;

    public bool Finished { get { return mFinished; } }

    /// <summary>
    /// The anchor position used last. LateUpdate compares it with a freshly computed one to detect
    /// that the anchor moved.
    /// </summary>
    private Vector3 mWorldPoint = Vector3.zero;
    /// <summary>
    /// FlyOffManager assigns this handle, and CancelFlyOff matches on it.
    /// </summary>
    private int mFlyOffHandle = 0;

    public int FlyOffHandle
    {
        get
        {
            return mFlyOffHandle;
        }
        set
        {
            mFlyOffHandle = value;
        }
    }

    /// <summary>
    /// Seconds of flight remaining, reset to flySpeed by SendFlyOff.
    /// </summary>
    private float mLengthToFly = 0;
    /// <summary>
    /// An absolute Time.time deadline that ends the popup even if the per-frame countdown lags.
    /// </summary>
    private float mFinishBy;

    /// <summary>
    /// The LeanTween id, or -1 before the first SendFlyOff. While it is -1, LateUpdate neither
    /// follows the anchor nor checks for the end.
    /// </summary>
    int mTween = -1;

    private GameObject mContainer;
    public GameObject Container { get { return mContainer; } }


    /// <summary>
    /// Setting Finished lets FlyOffManager move this instance to its free list on its next Update.
    /// Detaching and clearing mContainer means the next use needs a container from ResetData. The
    /// cancel methods in FlyOffManager call LeanTween.cancel before this.
    /// </summary>
    public void Deactivate()
    {
        MessageText.gameObject.SetActive(false);
        mFinished = true;
        mActive = false;
        gameObject.transform.SetParent(null);
        mContainer = null;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Requires mFly and mContainer to be set by CreateNewFlyoff or ResetData, because
    /// mContainer.transform and mFly fields are read without null checks.
    /// </summary>
    public void SendFlyOff()
    {
        mFinished = false;

        mActive = true;

        //Very hacked stupid version
        float scale = Anvil.ActiveUX.TerrainVisual.ActiveCameraControl.GetCurrentScale();

        MessageText.color = mFly.color;
        Image.color = mFly.color;

        gameObject.SetActive(true);

        // Parenting comes before any placement because the camera-space helpers convert into
        // transform.parent, and the uiSpace check reads the parent's rect width.
        transform.SetParent(mContainer.transform);

        if(mFly.fontType == FontType.header && MessageText != null)
        {
            MessageText.font = FontHeader;
        }

        RectTransform rectTrans = gameObject.transform as RectTransform;

        Vector3 scaledpoint;

        // There are three anchor cases: a live world object, a stored worldLocation when
        // DontDestroyWithParent is set, or the caller's StartingPos as given.
        if (mFly.worldObject != null && mFly.worldObject.Visual != null)
        {
            // Storing the visual position lets a DontDestroyWithParent popup keep tracking this
            // spot in LateUpdate after the object's visual is gone.
            mFly.worldLocation = mFly.worldObject.GetVisualPosition();

            if(!mFly.overlayItem)
            {
                scaledpoint = UIHelpers.PositionFromWorldObjectCameraSpace(mFly.worldObject.Visual.transform.position, Anvil.ActiveUX.TerrainVisual, transform.parent.transform);
            }
            else
            {
                scaledpoint = UIHelpers.PositionOffsetFromWorldObject(Camera.main, mFly.worldObject.Visual, transform, new Vector3(0,70));
            }

            mWorldPoint = scaledpoint;


            if(mFly.overlayItem)
            {
                rectTrans.position = scaledpoint;
            }
            else
            {
                rectTrans.anchoredPosition = scaledpoint;
            }
            

            
            // StartingPos becomes the base that the tween callback adds its vertical offset to.
            mFly.StartingPos = scaledpoint;
        }
        else if (mFly.DontDestroyWithParent)
        {
            if (!mFly.overlayItem)
            {
                scaledpoint = UIHelpers.PositionFromWorldObjectCameraSpace(mFly.worldLocation, Anvil.ActiveUX.TerrainVisual, transform.parent);
            }
            else
            {
                scaledpoint = UIHelpers.PositionOffsetFromWorldPosition(Camera.main, mFly.worldLocation, transform, new Vector3(0, 70));
            }

            mWorldPoint = scaledpoint;

            if (mFly.overlayItem)
            {
                rectTrans.position = scaledpoint;
            }
            else
            {
                rectTrans.anchoredPosition = scaledpoint;
            }

            //HACK: Setting position to zero so that we don't have to find out where the camera is
            rectTrans.localPosition = new Vector3(rectTrans.localPosition.x, rectTrans.localPosition.y, 0);
            // The fixed world location is handled like the live object, projected once and then
            // used as the tween base.
            mFly.StartingPos = scaledpoint;
        }
        else
        {
            // With no anchor, the caller's StartingPos is used directly. UI-space popups rely on
            // this case.
            scaledpoint = mFly.StartingPos;
            mWorldPoint = scaledpoint;
        }

        

        // The position is applied again after the branches so that the StartingPos case is also
        // placed.
        if (mFly.overlayItem)
        {
            rectTrans.position = scaledpoint;
        }
        else
        {
            rectTrans.anchoredPosition = scaledpoint;
        }
        // Uniform scale is the camera scale times sizeOfFlyOff, for example 1.2 × 1 = 1.2. Unlike
        // LateUpdate, this value is not clamped to the 0.75–1.5 range.
        gameObject.transform.localScale = new Vector3(scale * mFly.sizeOfFlyOff, scale * mFly.sizeOfFlyOff, scale * mFly.sizeOfFlyOff);

        switch (mFly.type)
        {
            // CrossFadeAlpha to 1 over one frame restores full opacity, which the fade-out of a
            // previous use of this pooled object left at zero.
            case FlyOffType.textimage:

                MessageText.SetText(mFly.text);
                MessageText.gameObject.SetActive(true);

                MessageText.CrossFadeAlpha(1.0f, Time.deltaTime, true);

                Image.gameObject.SetActive(true);
                Image.sprite = mFly.itemImage;
                Image.CrossFadeAlpha(1.0f, Time.deltaTime, true);

                break;
            case FlyOffType.imageonly:

                MessageText.gameObject.SetActive(false);

                Image.gameObject.SetActive(true);
                Image.sprite = mFly.itemImage;
                Image.CrossFadeAlpha(1.0f, Time.deltaTime, true);

                break;
            case FlyOffType.textonly:

                MessageText.SetText(mFly.text);
                MessageText.gameObject.SetActive(true);
                MessageText.CrossFadeAlpha(1.0f, Time.deltaTime, true);

                Image.gameObject.SetActive(false);

                break;
        }

        //Modify localized position for ui space items, we want to not have the ui go off screen
        if (mFly.uiSpace)
        {

            // The text's preferred width is the margin. For example, x = 50 with width 120 gives
            // 50 − 120 < 0, so the text is left-aligned and StartingPos.x is pinned to 0.
            float margin = MessageText.preferredWidth;

            if (transform.position.x - margin < 0)
            {
                MessageText.alignment = TextAlignmentOptions.Left;
                mFly.StartingPos.x = 0;
            }
            else if (transform.position.x + margin >= (transform.parent as RectTransform).rect.width)
            {
                MessageText.alignment = TextAlignmentOptions.Right;
            }
            else
            {
                MessageText.alignment = TextAlignmentOptions.Center;
            }

            scaledpoint = mFly.StartingPos;
            mWorldPoint = scaledpoint;
            // For UI-space popups, world position is set from StartingPos whatever overlayItem
            // says.
            rectTrans.position = scaledpoint;

        }

        mLengthToFly = mFly.flySpeed;
        // For example, Time.time 10, flySpeed 2.5 and delay 0.5 give a deadline of 13.
        mFinishBy = Time.time + mLengthToFly + mDelay;

        // The tween value runs from 0 to distanceToFly over flySpeed seconds with easeOutQuart,
        // and each step sets y to StartingPos.y plus the value. Because it reads StartingPos every
        // step, LateUpdate can move the base while the rise continues smoothly.
        mTween = LeanTween.value(gameObject, (Action<float> )((value) =>
            {
                if (mFly.overlayItem)
                {
                    rectTrans.position = new Vector3(rectTrans.position.x, mFly.StartingPos.y + value, rectTrans.position.z);
                }
                else
                {
                    rectTrans.anchoredPosition = new Vector3(rectTrans.anchoredPosition.x, mFly.StartingPos.y + value, 0);
                }

            }), 0.0f, mFly.distanceToFly, mLengthToFly).setDelay(mDelay).setEase(LeanTweenType.easeOutQuart).id;
    }

    /// <summary>
    /// Instantiates the prefab from Anvil.ActiveUX under the container. Zeroing the world position
    /// and then calling SetParent with false leaves the popup at the container's local origin. It
    /// stays inactive until SendFlyOff, and the handle is left for the caller to set.
    /// </summary>
    static public FlyOff CreateNewFlyoff(GameObject container, System.Object messageData, FlyOffType type = FlyOffType.textonly)
    {
        var fo = GameObject.Instantiate(Anvil.ActiveUX.FlyoffPrefab, container.transform.position, Quaternion.identity);

        fo.transform.position = Vector3.zero;

        fo.transform.SetParent(container.transform, false);
        
        var component = fo.GetComponent<FlyOff>();
        component.mFly = (FlyOffObject)messageData;

        fo.SetActive(false);
        component.mFinished = false;
        component.mActive   = false;

        component.mDelay    = component.mFly.delay;

        component.mContainer = container;
        return component;
    }

    /// <summary>
    /// Reconfigures a pooled instance without touching its GameObject, which stays inactive until
    /// SendFlyOff. It always returns true.
    /// </summary>
    public bool ResetData(GameObject container, System.Object messageData, int flyOffNumber)
    {
        mContainer = container;

        mFly = (FlyOffObject)messageData;
        mFlyOffHandle = flyOffNumber;

        mFinished = false;
        mActive   = false;

        mDelay    = mFly.delay;

        return true;
    }

    private void LateUpdate()
    {
        // Nothing is configured before the first CreateNewFlyoff or ResetData.
        if (mFly == null) return;

        RectTransform rectTrans = gameObject.transform as RectTransform;

        Vector3 scaledpoint;

        //Modify localized position for ui space items, we want to not have the ui go off screen
        if (mFly.uiSpace)
        {
            // Keeps the popup's half-width inside the parent. For example, with parent width 800
            // and own width 200, x = 750 fails 750 + 100 < 800, so x becomes 700. Only x is
            // applied, and y is left to the tween.
            if (transform.position.x - rectTrans.rect.width / 2 < 0)
            {

                mFly.StartingPos = new Vector3( rectTrans.rect.width / 2, mFly.StartingPos.y, mFly.StartingPos.z);
            }
            else if (transform.position.x + rectTrans.rect.width / 2 >= (transform.parent as RectTransform).rect.width)
            {
                mFly.StartingPos = new Vector3((transform.parent as RectTransform).rect.width - rectTrans.rect.width / 2, mFly.StartingPos.y, mFly.StartingPos.z);
            }

            scaledpoint = mFly.StartingPos;
            mWorldPoint = scaledpoint;
            rectTrans.position = new Vector3(scaledpoint.x, rectTrans.position.y, rectTrans.position.z);

        }

        // Without a main camera nothing can be projected, so every popup is cancelled through
        // UIManager's flyoff instance.
        if (Camera.main == null)
        {
            UIManager.FlyOffInstance.CancelAllFlyOffs();
            return;
        }
        //If there is a camera control script, apply the scaling from that (used in RTS/builder projects)
        float currentScale = 1.0f;
        if (Camera.main.GetComponent<CameraControl>() != null)
        {
            currentScale = Camera.main.GetComponent<CameraControl>().GetCurrentScale();
        }

        // The camera scale is clamped to 0.75–1.5, so 2.0 becomes 1.5 before it is multiplied by
        // sizeOfFlyOff.
        if (currentScale > 1.5f)
        {
            currentScale = 1.5f;
        }
        else if (currentScale < 0.75f)
        {
            currentScale = 0.75f;
        }

        gameObject.transform.localScale = new Vector3(currentScale * mFly.sizeOfFlyOff, currentScale * mFly.sizeOfFlyOff, currentScale * mFly.sizeOfFlyOff);

        //If the world object that a flyoff is connected with gets deleted, destory the flyoff as well because there is no place to fly to and nowhere to start
        if ((mFly.worldObject == null || mFly.worldObject.Visual == null) && !mFly.DontDestroyWithParent && !mFly.uiSpace)
        {
            // Popups that are UI-space, or that set DontDestroyWithParent, survive losing their
            // object.
            Deactivate();
            return;
        }

        //Modifiers to active time
        if (mDelay <= 0)
        {
            // The countdown runs only once the delay is used up.
            mLengthToFly -= Time.deltaTime;
        }
        else
        {
            mDelay -= Time.deltaTime;
        }

        if (mDelay < 0)
        {
            // Any overshoot past zero is dropped rather than carried into the countdown.
            mDelay = 0;
        }

        //Fade it out at 1/2 the time before it ends
        if (mLengthToFly < 0.5 * mFly.flySpeed)
        {
            // This starts once less than half of flySpeed remains, for example at 1.25 seconds for
            // a flySpeed of 2.5. It is re-issued every frame with the shrinking remaining time, so
            // the popup reaches zero as it ends.
            MessageText.CrossFadeAlpha(0, mLengthToFly, true);
            Image.CrossFadeAlpha(0, mLengthToFly, true);
        }


        if (mTween != -1)
        {
            // The flyoff is tracked only while its tween still exists, and checked for its end
            // after the tween is gone too.
            LTDescr descr = LeanTween.description(mTween);
            // The description is null once the tween completes or is cancelled, which stops anchor
            // following.
            if (descr != null)
            {
                
                MessageText.color = mFly.color;

                // This defaults to StartingPos, so a popup with no anchor compares equal to
                // mWorldPoint and is not shifted.
                Vector3 possibleNewPosition = mFly.StartingPos;

                if (mFly.worldObject != null && mFly.worldObject.Visual != null)
                {
                    if(!mFly.overlayItem)
                    {
                        possibleNewPosition = UIHelpers.PositionFromWorldObjectCameraSpace(mFly.worldObject.Visual.transform.position, Anvil.ActiveUX.TerrainVisual, transform.parent.transform);
                    }
                    else
                    {
                        possibleNewPosition = UIHelpers.PositionOffsetFromWorldObject(Camera.main, mFly.worldObject.Visual, transform, new Vector3(0, 70));
                    }
                }
                else if(mFly.DontDestroyWithParent)
                {
                    if (!mFly.overlayItem)
                    {
                        possibleNewPosition = UIHelpers.PositionFromWorldObjectCameraSpace(mFly.worldLocation, Anvil.ActiveUX.TerrainVisual, transform.parent.transform);
                    }
                    else
                    {
                        possibleNewPosition = UIHelpers.PositionOffsetFromWorldPosition(Camera.main, mFly.worldLocation, transform, new Vector3(0, 70));
                    }
                }


                if (!mWorldPoint.Equals(possibleNewPosition))
                {
                    //Modify the remaining distance based on the baseVector point
                    float compundTweenedPoint;


                    if (mFly.overlayItem)
                    {
                        // The current offset is the tweened y minus the old anchor y. For example,
                        // if the anchor moves from y 300 to 320 while the popup is at 350, the
                        // offset is 50 and the new y is 370.
                        compundTweenedPoint = rectTrans.position.y;
                    }
                    else
                    {
                        compundTweenedPoint = rectTrans.anchoredPosition.y;
                    }
                    float distance = mFly.distanceToFly - (compundTweenedPoint - mWorldPoint.y);

                    if (((mFly.distanceToFly > 0) && (distance < 0)))
                    {
                        distance = 0;
                    }
                    else if (((mFly.distanceToFly < 0) && (distance > 0)))
                    {
                        distance = 0;
                    }

                    if(mFly.overlayItem)
                    {
                        rectTrans.position = new Vector3(possibleNewPosition.x, possibleNewPosition.y + (compundTweenedPoint - mWorldPoint.y), possibleNewPosition.z);
                    }
                    else
                    {
                        rectTrans.anchoredPosition = new Vector3(possibleNewPosition.x, possibleNewPosition.y + (compundTweenedPoint - mWorldPoint.y), possibleNewPosition.z);
                    }
                    

                    // Re-basing StartingPos makes the tween callback continue from the moved
                    // anchor.
                    mFly.StartingPos = possibleNewPosition;

                    mWorldPoint = possibleNewPosition;
                }
            }

            // The popup ends on whichever comes first, the countdown or the absolute deadline.
            if (mLengthToFly <= 0 || Time.time > mFinishBy)
            {
                Deactivate();
            }
        }
    }
}
