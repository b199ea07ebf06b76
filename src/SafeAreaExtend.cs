/*
 * Grows a UI element outward by the screen margin that lies outside the safe area on one chosen
 * side. Awake records the element's authored anchored position and size. Each LateUpdate reads the
 * safe rect and screen size from UIManager and recalculates only when the safe rect or the
 * dialog's x scale has changed. Every recalculation starts again from the recorded values, so
 * offsets never pile up. The margin is measured in screen pixels and is divided by the dialog's
 * scale to turn it into the dialog's local units.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

public class SafeAreaExtend : UIBehaviour
{
    public enum ExtendDirection
    {
        FromLeft = 0,
        FromRight = 1,
        FromTop = 2,
        FromBottom = 3

    }

    [SerializeField]
    DialogBase dialog;

    public ExtendDirection extendDirection;

    private RectTransform rectTransform;
    private Vector2 startAnchorPos;
    private Vector2 startSize;

    private Rect lastSafeRect;
    /// <summary>
    /// Starting at 0 makes the first LateUpdate recalculate, unless the dialog's x scale is itself
    /// 0.
    /// </summary>
    private float lastScale = 0;    //detect scaling

    protected override void Awake()
    {
        rectTransform = this.GetComponent<RectTransform>();
        startAnchorPos = rectTransform.anchoredPosition;
        startSize = rectTransform.sizeDelta;
    }

    void LateUpdate()
    {
        Rect safeRect = UIManager.Instance.ScreenSafeArea;
        Vector2 screenDim = UIManager.Instance.ScreenDimensions;

        //recalculate if necessary
        if (safeRect != lastSafeRect || dialog.transform.localScale.x != lastScale)
        {
            float newDelta = 0;
            switch (extendDirection)
            {
                case ExtendDirection.FromLeft:
                        // Example: a safe rect with x = 88 and a dialog scale of 0.5 give 176, so
                        // the element shifts 176 local units left and becomes 176 wider.
                        newDelta = safeRect.x / dialog.transform.localScale.x;
                        rectTransform.anchoredPosition = startAnchorPos + new Vector2(-newDelta, 0);
                        rectTransform.sizeDelta = startSize + new Vector2(newDelta, 0);
                    break;

                case ExtendDirection.FromRight:
                    // The right margin is the screen width minus the safe rect's right edge, for
                    // example 2436 - (0 + 2340) = 96 pixels.
                    newDelta = ((screenDim.x - (safeRect.x + safeRect.width))) / dialog.transform.localScale.x;
                    rectTransform.anchoredPosition = startAnchorPos + new Vector2(newDelta, 0);
                    rectTransform.sizeDelta = startSize + new Vector2(newDelta, 0);
                    break;


                case ExtendDirection.FromTop:
                    // safeRect.y is treated as the distance from the bottom, so the top margin is
                    // the screen height minus the safe rect's top edge.
                    newDelta = (screenDim.y - (safeRect.y + safeRect.height)) / dialog.transform.localScale.y;
                    rectTransform.anchoredPosition = startAnchorPos + new Vector2(0, newDelta);
                    rectTransform.sizeDelta = startSize + new Vector2(0, newDelta);
                    break;


                case ExtendDirection.FromBottom:
                    newDelta = safeRect.y / dialog.transform.localScale.y;
                    rectTransform.anchoredPosition = startAnchorPos + new Vector2(0, -newDelta);
                    rectTransform.sizeDelta = startSize + new Vector2(0, newDelta);
                    break;
            }


            // Remembered here so later frames skip the work until the safe rect or the scale
            // changes again.
            lastSafeRect = safeRect;
            lastScale = dialog.transform.localScale.x;
        }
    }
}
