/*
 * Shows a tooltip next to a target object and moves it there every frame, kept inside the parent
 * canvas, with a pointer arrow that still points at the target. Show fills in the title and body,
 * picks a placement, activates the parent and this object, and starts LeanTween fade and scale
 * tweens. Calling Show again with the same target hides the tooltip instead. LateUpdate recomputes
 * the position from ObjectAttached each frame and hides the tooltip once that reference is null.
 * Hide runs the tweens in reverse and clears ObjectAttached only when the fade completes, so
 * ObjectAttached and Showing are the state every method shares.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

using TMPro;

public class Tooltip : MonoBehaviour
{
    public TextMeshProUGUI Title, Body;
    /// <summary>
    /// Tween endpoints: Show fades alpha from alphaStart to alphaEnd and scales from scaleStart to
    /// scaleEnd over animationTime seconds, and Hide runs the same ranges backwards.
    /// </summary>
    public float alphaEnd = 1f, animationTime = 0.2f, scaleStart = 0.9f, scaleEnd = 1f;
    /// <summary>
    /// The four points are pointer arrows, and each placement shows and moves one of them.
    /// ObjectAttached is the target being followed, and a null value makes LateUpdate hide the
    /// tooltip.
    /// </summary>
    public GameObject ObjectAttached, TopPoint, BottomPoint, LeftPoint, RightPoint, TitleGO;
    /// <summary>
    /// Selects the scene-target branch (projected position plus BoxCollider extent) over the
    /// UI-target branch in both placement methods.
    /// </summary>
    public bool InWorldSpace;
    public bool setActiveNextUpdate = false;
    /// <summary>
    /// No initialiser, so unless it is set in the inspector it is 0 and tooltips fade in from fully
    /// transparent.
    /// </summary>
    public float alphaStart;
    public bool IsSide;
    /// <summary>
    /// Set at the end of Show and cleared at the start of Hide. Hide returns at once while it is
    /// false, so repeated Hide calls during a fade-out start no new tweens.
    /// </summary>
    public bool Showing;
    public bool AtExtents;
    /// <summary>
    /// When set, the UI-target branches convert the target's world position through this camera
    /// before comparing it with the canvas size.
    /// </summary>
    public Camera WorldSpaceUICamera;
    public VerticalLayoutGroup VLG;
    /// <summary>
    /// Passing the object that is already attached acts as a toggle: it clears ObjectAttached and
    /// starts Hide. Passing null while nothing is attached takes the same path, since null equals
    /// null.
    /// </summary>
    public void Show(string titleText, string bodyText, GameObject objectToAttach, bool WorldObject = false, TextAlignmentOptions alignment = TextAlignmentOptions.Center, bool isSide = false, Camera worldSpaceUICam = null, bool atExtents = false)
    {
        Body.alignment = alignment;
        if (ObjectAttached == objectToAttach)
        {
            ObjectAttached = null;
            Hide();
            return;
        }
        ObjectAttached = objectToAttach;
        InWorldSpace = WorldObject;

        // The title object is shown only for a non-empty title, and the layout's top padding
        // switches between 33 and 14 to match.
        if (string.IsNullOrEmpty(titleText))
        {
            TitleGO.SetGameObjectActive(false);
            VLG.padding.top = 33;
        }
        else
        {
            Title.SetText(titleText);
            TitleGO.SetGameObjectActive(true);
            VLG.padding.top = 14;
        }

        // SetText ignores a null message, so a null body keeps the text from the previous call.
        Body.SetText(bodyText);

        IsSide = isSide;

        WorldSpaceUICamera = worldSpaceUICam;

        AtExtents = atExtents;

        // Reached with a null target that differs from the current one: the parent is deactivated
        // at once with no tweens, and Showing keeps its old value.
        if (ObjectAttached == null)
        {
            transform.parent.gameObject.SetActive(false);
            return;
        }

        // The default placement runs first and shows TopPoint or BottomPoint. The side placement
        // below then turns both off again.
        var position = GetClosestOnScreenPosition();

        if (IsSide)
        {
            position = GetClosestOnScreenPositionSide();
        }
        gameObject.transform.position = position;
        transform.parent.gameObject.SetActive(true);
        transform.gameObject.SetActive(true);

        // Cancelling first stops a running hide tween, whose completion would otherwise deactivate
        // the parent and clear ObjectAttached just after this show.
        LeanTween.cancel(gameObject);
        // Alpha and scale are reset before tweening, so each tween starts from its start value
        // even if an earlier tween was cut off midway.
        GetComponent<CanvasGroup>().alpha = alphaStart;
        LeanTween.value(gameObject, a => GetComponent<CanvasGroup>().alpha = a, alphaStart, alphaEnd, animationTime).setEase(LeanTweenType.easeInOutQuart);

        transform.localScale = new Vector3(scaleStart, scaleStart, 1);
        LeanTween.value(gameObject, a => transform.localScale = new Vector3(a, a, 1), scaleStart, scaleEnd, animationTime).setEase(LeanTweenType.easeInOutQuart);

        Showing = true;
    }

    /// <summary>
    /// Returns early when the tooltip is inactive or already hiding. ObjectAttached stays set until
    /// the fade ends, so LateUpdate keeps the fading tooltip on its target.
    /// </summary>
    public void Hide()
    {
        if (transform.gameObject.activeInHierarchy == false || !Showing)
            return;
        Showing = false;
        LeanTween.cancel(gameObject);

        // Only the alpha tween carries the completion callback. Both tweens use animationTime, so
        // the deactivation comes when the scale tween ends too.
        LeanTween.value(gameObject, a => GetComponent<CanvasGroup>().alpha = a, alphaEnd, alphaStart, animationTime).setEase(LeanTweenType.easeInOutQuart).setOnComplete(() =>
        {
            transform.parent.gameObject.SetActive(false);
            ObjectAttached = null;
        });

        LeanTween.value(gameObject, a => transform.localScale = new Vector3(a, a, 1), scaleEnd, scaleStart, animationTime).setEase(LeanTweenType.easeInOutQuart);

    }

    /// <summary>
    /// LateUpdate runs after the frame's Update calls, so the tooltip follows the target's newest
    /// position. Under Unity's equality a destroyed target also compares equal to null and triggers
    /// Hide.
    /// </summary>
    private void LateUpdate()
    {
        // hide UI if no longer attached to a game object
        if (ObjectAttached == null)
        {
            Hide();
            return;
        }

        // update our position
        gameObject.transform.position = IsSide ? GetClosestOnScreenPositionSide() : GetClosestOnScreenPosition();
    }

    /// <summary>
    /// Returns a world position that keeps the tooltip inside the parent canvas, whose size is its
    /// rect size times its lossy scale. As a side effect it shows the top or bottom pointer and
    /// slides it toward the target. In every branch x ends up between half the tooltip width and
    /// the canvas width minus that half.
    /// </summary>
    protected Vector3 GetClosestOnScreenPosition()
    {
        var CanvasRT = transform.parent as RectTransform;
        var UIRT = transform as RectTransform;
        var topPointRT = TopPoint.transform as RectTransform;
        var bottomPointRT = BottomPoint.transform as RectTransform;

        if (InWorldSpace)
        {
            float x = 0;
            float y = 0;
            // normally, place above the object
            GameObject pointer;
            // The target is projected by UIHelpers with a zero offset, and the result is compared
            // with scaled canvas sizes as a canvas-space position.
            var pos = UIHelpers.PositionOffsetFromGameObject(EVVONEX.Anvil.Anvil.ActiveUX.TerrainVisual.ActiveCamera, ObjectAttached, transform, Vector3.zero);
            // Requires a BoxCollider on the target. Its z size times the target's z scale is used
            // as the target's on-screen height.
            var bounds = ObjectAttached.transform.GetComponent<BoxCollider>();
            // Target in the upper half: the tooltip goes below it with the top pointer shown.
            // Otherwise it goes above and also adds the full tooltip height; for example, target y
            // 300, half height 20, tooltip 120 and pointer 10 give y 450.
            if (pos.y > transform.lossyScale.y * CanvasRT.rect.height / 2) {

                y = pos.y - (ObjectAttached.transform.lossyScale.z * bounds.size.z / 2) - (topPointRT.rect.height * TopPoint.transform.lossyScale.y);

                BottomPoint.gameObject.SetActive(false);
                TopPoint.gameObject.SetActive(true);
                pointer = TopPoint;
            }
            else
            {
                y = pos.y + (ObjectAttached.transform.lossyScale.z * bounds.size.z / 2) + transform.lossyScale.y * UIRT.rect.height + (bottomPointRT.rect.height * BottomPoint.transform.lossyScale.y);
                TopPoint.gameObject.SetActive(false);
                BottomPoint.gameObject.SetActive(true);
                pointer = BottomPoint;
            }
            // With local x set back to 0, the pointer stays centred unless a clamp branch below
            // moves it.
            pointer.transform.localPosition = new Vector3(0, pointer.transform.localPosition.y); // pointer should  always center over tooltip if triangle appears
            var pointerRT = pointer.transform as RectTransform;

            // Right clamp, for example canvas 1920 and tooltip 300 at scale 1: any target x above
            // 1770 pins x to 1770. The pointer then takes the target's x, limited so it never
            // crosses the canvas edge.
            if (pos.x > transform.parent.lossyScale.x * CanvasRT.rect.width - transform.lossyScale.x * UIRT.rect.width / 2) {
                // The expression reduces to the canvas width minus half the tooltip width.
                x = pos.x - (pos.x - (transform.parent.lossyScale.x*CanvasRT.rect.width)) - (transform.lossyScale.x * UIRT.rect.width / 2);

                if (pos.x > transform.parent.lossyScale.x * CanvasRT.rect.width - pointer.transform.lossyScale.x * pointerRT.rect.width / 2) {
                    pointer.transform.position = new Vector3(transform.parent.lossyScale.x * CanvasRT.rect.width - pointer.transform.lossyScale.x * pointerRT.rect.width / 2, pointer.transform.position.y, 0f);
                }
                else {
                    pointer.transform.position = new Vector3(pos.x, pointer.transform.position.y);
                }
            }
            else if(pos.x < transform.lossyScale.x * UIRT.rect.width / 2)
            {
                x = transform.lossyScale.x * UIRT.rect.width / 2;
                if (pos.x < pointer.transform.lossyScale.x * pointerRT.rect.width / 2) {
                    pointer.transform.position = new Vector3(pointer.transform.lossyScale.x * pointerRT.rect.width / 2, pointer.transform.position.y, 0f);
                }
                else {
                    pointer.transform.position = new Vector3(pos.x, pointer.transform.position.y);
                }
            }
            else
            {
                // Inside both limits the tooltip is centred on the target, and the pointer keeps
                // its centred local position.
                x = pos.x;
            }

            return new Vector3(x, y, 0);
        }
        else
        {
            float x = 0;
            float y = 0;

            // normally, place above the object
            GameObject pointer;

            Vector3 screenPos = ObjectAttached.transform.position;
            if (WorldSpaceUICamera != null)
            {
                // if ObjectAttached is a World Space RectTransform, it's world position needs to be converted to
                // screenspace position which is in internal world-space coordinates of the Canvas.
                screenPos = UIHelpers.WorldToScreenPoint(WorldSpaceUICamera, screenPos);
            }

            // This branch expects a RectTransform on the target, and its rect height is the
            // target's extent.
            var imageRT = ObjectAttached.transform as RectTransform;

            if (screenPos.y > transform.parent.lossyScale.y * CanvasRT.rect.height / 2)
            {
                // The target's height scale is corrected for its own canvas by dividing out the
                // canvas transform scale and applying scaleFactor; for example, lossy y 2 under a
                // canvas with local scale 2 and scaleFactor 1.5 gives 1.5.
                float imagecanvasY = ObjectAttached.transform.lossyScale.y;
                var imageCanvas = ObjectAttached.GetComponentInParent<Canvas>();
                if (imageCanvas != null) {
                    imagecanvasY = imagecanvasY / imageCanvas.transform.localScale.y * imageCanvas.scaleFactor;
                }
                y = screenPos.y - (imagecanvasY * imageRT.rect.height / 2) - topPointRT.rect.height * TopPoint.transform.lossyScale.y;

                BottomPoint.gameObject.SetActive(false);
                TopPoint.gameObject.SetActive(true);
                pointer = TopPoint;
            }
            else
            {
                float imagecanvasY = ObjectAttached.transform.lossyScale.y;
                var imageCanvas = ObjectAttached.GetComponentInParent<Canvas>();
                if (imageCanvas != null) {
                    imagecanvasY = imagecanvasY / imageCanvas.transform.localScale.y * imageCanvas.scaleFactor;
                }
                y = screenPos.y + (imagecanvasY * imageRT.rect.height / 2) + transform.lossyScale.y * UIRT.rect.height + bottomPointRT.rect.height * BottomPoint.transform.lossyScale.y;
                TopPoint.gameObject.SetActive(false);
                BottomPoint.gameObject.SetActive(true);
                pointer = BottomPoint;
            }
            pointer.transform.localPosition = new Vector3(0, pointer.transform.localPosition.y); // pointer should  always center over tooltip if triangle appears
            var pointerRT = pointer.transform as RectTransform;

            if (screenPos.x > transform.parent.lossyScale.x*CanvasRT.rect.width - transform.lossyScale.x * UIRT.rect.width / 2)
            {
                // Reduces to the canvas width minus half the tooltip width, the same limit as the
                // scene branch.
                x = screenPos.x - (screenPos.x - (transform.parent.lossyScale.x * CanvasRT.rect.width - transform.lossyScale.x * UIRT.rect.width / 2));

                if (screenPos.x > transform.parent.lossyScale.x * CanvasRT.rect.width - pointer.transform.lossyScale.x * pointerRT.rect.width / 2)
                {
                    pointer.transform.position = new Vector3(transform.parent.lossyScale.x * CanvasRT.rect.width - pointer.transform.lossyScale.x * pointerRT.rect.width / 2, pointer.transform.position.y, 0f);
                }
                else
                {
                    pointer.transform.position = new Vector3(screenPos.x, pointer.transform.position.y);
                }
            }
            else if (screenPos.x < transform.lossyScale.x * UIRT.rect.width / 2)
            {
                x = transform.lossyScale.x * UIRT.rect.width / 2;
                if (screenPos.x < (pointer.transform.lossyScale.x * pointerRT.rect.width / 2))
                {
                    pointer.transform.position = new Vector3(pointer.transform.lossyScale.x * pointerRT.rect.width / 2, pointer.transform.position.y, 0f);
                }
                else
                {
                    pointer.transform.position = new Vector3(screenPos.x, pointer.transform.position.y);
                }
            }
            else
            {
                x = screenPos.x;
            }

            return new Vector3(x, y, 0);
        }
    }

    /// <summary>
    /// A target in the right half puts the tooltip to its left with RightPoint shown; otherwise it
    /// goes to the right with LeftPoint shown. TopPoint and BottomPoint are hidden in both cases.
    /// The x offset is half the target width, plus half the tooltip width, plus the pointer length
    /// read from the pointer's rect height. y is the target y plus half the tooltip height, held
    /// between the full tooltip height and the canvas height. For example, canvas 1080 and tooltip
    /// 200 give y 1080 for any target above 980, y 200 below 100, and y 600 at target y 500.
    /// </summary>
    protected Vector3 GetClosestOnScreenPositionSide()
    {
        var CanvasRT = transform.parent as RectTransform;
        var UIRT = transform as RectTransform;

        var RightPointRT = RightPoint.transform.GetComponent<RectTransform>();
        var LeftPointRT = LeftPoint.transform.GetComponent<RectTransform>();

        if (InWorldSpace)
        {

            float x = 0;
            float y = 0;

            GameObject pointer;

            var pos = UIHelpers.PositionOffsetFromGameObject(EVVONEX.Anvil.Anvil.ActiveUX.TerrainVisual.ActiveCamera, ObjectAttached, transform, Vector3.zero);

            // Requires a BoxCollider, whose x size times the target's x scale is used as the
            // target's width.
            var bounds = ObjectAttached.transform.GetComponent<BoxCollider>();
            if (pos.x > transform.lossyScale.x * CanvasRT.rect.width / 2)
            {
                x = pos.x - (ObjectAttached.transform.lossyScale.x * bounds.size.x / 2) - (transform.lossyScale.x * (UIRT.rect.width / 2)) - (RightPointRT.rect.height * RightPoint.transform.lossyScale.y);
                LeftPoint.gameObject.SetActive(false);
                RightPoint.gameObject.SetActive(true);
                TopPoint.gameObject.SetActive(false);
                BottomPoint.gameObject.SetActive(false);
                pointer = RightPoint;
            }
            else
            {
                x = pos.x + (ObjectAttached.transform.lossyScale.x * bounds.size.x / 2) + (transform.lossyScale.x * (UIRT.rect.width / 2)) + (LeftPointRT.rect.height * LeftPoint.transform.lossyScale.y);
                LeftPoint.gameObject.SetActive(true);
                RightPoint.gameObject.SetActive(false);
                TopPoint.gameObject.SetActive(false);
                BottomPoint.gameObject.SetActive(false);
                pointer = LeftPoint;
            }
            // The anchored position is zeroed so the pointer starts centred on the tooltip's side
            // before the clamps move it.
            pointer.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0); // pointer should  always center over tooltip if triangle appears
            var pointerRT = pointer.transform as RectTransform;

            if (pos.y > transform.parent.lossyScale.y * CanvasRT.rect.height - transform.lossyScale.y * UIRT.rect.height / 2)
            {
                y = pos.y - (pos.y - (transform.parent.lossyScale.y * CanvasRT.rect.height));

                // A side pointer's vertical extent is its rect width times its x scale, so it is
                // pinned half that distance from the top edge.
                if (pos.y > transform.parent.lossyScale.y * CanvasRT.rect.height - pointer.transform.lossyScale.x * pointerRT.rect.width / 2)
                {
                    pointer.transform.position = new Vector3(pointer.transform.position.x, transform.parent.lossyScale.y * CanvasRT.rect.height - pointer.transform.lossyScale.x * pointerRT.rect.width / 2, 0);
                }
                else
                {
                    pointer.transform.position = new Vector3(pointer.transform.position.x, pos.y);
                }
            }
            else if (pos.y < transform.lossyScale.y * UIRT.rect.height / 2)
            {
                y = transform.lossyScale.y * UIRT.rect.height;
                if (pos.y < (pointer.transform.lossyScale.x * pointerRT.rect.width / 2))
                {
                    pointer.transform.position = new Vector3(pointer.transform.position.x, pointer.transform.lossyScale.x * pointerRT.rect.width / 2, 0);
                }
                else
                {
                    pointer.transform.position = new Vector3(pointer.transform.position.x, pos.y);
                }
            }
            else
            {
                y = pos.y + transform.lossyScale.y * UIRT.rect.height / 2;
            }

            return new Vector3(x, y, 0);
        }
        else
        {
            float x = 0;
            float y = 0;

            GameObject pointer;
            Vector3 screenPos = ObjectAttached.transform.position;
            if (WorldSpaceUICamera != null)
            {
                screenPos = UIHelpers.WorldToScreenPoint(WorldSpaceUICamera, screenPos);
            }
            // Mirrors the scene branch, but the target RectTransform's rect width stands in for
            // the collider size.
            var imageRT = ObjectAttached.transform as RectTransform;
            if (screenPos.x > transform.lossyScale.x * CanvasRT.rect.width / 2)
            {
                x = screenPos.x - (ObjectAttached.transform.lossyScale.x * imageRT.rect.width / 2) - (transform.lossyScale.x * (UIRT.rect.width / 2)) - (RightPointRT.rect.height * RightPoint.transform.lossyScale.y);
                LeftPoint.gameObject.SetActive(false);
                RightPoint.gameObject.SetActive(true);
                TopPoint.gameObject.SetActive(false);
                BottomPoint.gameObject.SetActive(false);
                pointer = RightPoint;
            }
            else
            {
                x = screenPos.x + (ObjectAttached.transform.lossyScale.x * imageRT.rect.width / 2) + (transform.lossyScale.x * (UIRT.rect.width / 2)) + (LeftPointRT.rect.height * LeftPoint.transform.lossyScale.y);
                LeftPoint.gameObject.SetActive(true);
                RightPoint.gameObject.SetActive(false);
                TopPoint.gameObject.SetActive(false);
                BottomPoint.gameObject.SetActive(false);
                pointer = LeftPoint;
            }
            var pointerRT = pointer.transform as RectTransform;
            pointerRT.anchoredPosition = new Vector2(0, 0); // pointer should  always center over tooltip if triangle appears

            if (screenPos.y > transform.parent.lossyScale.y * CanvasRT.rect.height - transform.lossyScale.y * UIRT.rect.height / 2)
            {
                y = screenPos.y - (screenPos.y - (transform.parent.lossyScale.y * CanvasRT.rect.height));

                if (screenPos.y > transform.parent.lossyScale.y * CanvasRT.rect.height - pointer.transform.lossyScale.x * pointerRT.rect.width / 2)
                {
                    pointer.transform.position = new Vector3(pointer.transform.position.x, transform.parent.lossyScale.y * CanvasRT.rect.height - pointer.transform.lossyScale.x * pointerRT.rect.width / 2, 0);
                }
                else
                {
                    pointer.transform.position = new Vector3(pointer.transform.position.x, screenPos.y);
                }
            }
            else if (screenPos.y < transform.lossyScale.y * UIRT.rect.height / 2)
            {
                y = transform.lossyScale.y * UIRT.rect.height;
                if (screenPos.y < (pointer.transform.lossyScale.x * pointerRT.rect.width / 2))
                {
                    pointer.transform.position = new Vector3(pointer.transform.position.x, pointer.transform.lossyScale.x * pointerRT.rect.width / 2, 0);
                }
                else
                {
                    pointer.transform.position = new Vector3(pointer.transform.position.x, screenPos.y);
                }
            }
            else
            {
                y = screenPos.y + transform.lossyScale.y * UIRT.rect.height / 2;
            }

            return new Vector3(x, y, 0);
        }

    }

}
