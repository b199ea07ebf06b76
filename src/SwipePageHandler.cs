/*
 * Turns a horizontal touch swipe into a page-left or page-right call. Update polls the first
 * touch, storing where it began and, when it ends, passing both points to DetectSwipe, which calls
 * SwipeLeft or SwipeRight.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class SwipePageHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public InspectCardDialog cardInspector;

    private Vector2 firstPos;
    private Vector2 secondPos;
    private Vector2 swipe;

    public Action SwipeLeft;
    public Action SwipeRight;

    /// <summary>
    /// A null callback falls back to cardInspector's PageLeft or PageRight, so cardInspector must
    /// be set unless both callbacks are given.
    /// </summary>
    public void Setup(Action left, Action right)
    {
        if(left != null)
        {
            SwipeLeft   = left;
        }
        else
        {
            SwipeLeft   = cardInspector.PageLeft;
        }

        if(right != null)
        {
            SwipeRight  = right;
        }
        else
        {
            SwipeRight  = cardInspector.PageRight;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
    }

    public void OnPointerUp(PointerEventData eventData)
    {
    }

    // Update is called once per frame
    void Update()
    {
        if(Input.touches.Length > 0)
        {
            Touch touch = Input.GetTouch(0);
            if(touch.phase == TouchPhase.Began)
            {
                firstPos = new Vector2(touch.position.x, touch.position.y);
            }
            if(touch.phase == TouchPhase.Ended && firstPos != Vector2.zero)
            {
                secondPos = new Vector2(touch.position.x, touch.position.y);
                DetectSwipe();
                // Vector2.zero marks that no start is pending, so each swipe needs a fresh Began
                // phase.
                firstPos = Vector2.zero;
            }
        }
    }

    void DetectSwipe()
    {
        swipe = secondPos - firstPos;

        // A horizontal move shorter than a tenth of the screen width is ignored, such as anything
        // under 108 pixels on a 1080-pixel-wide screen.
        if(Math.Abs(swipe.x) < Screen.width * 0.1f)
        {
            return;
        }

        swipe.Normalize();
        // After normalizing, a y between -0.5 and 0.5 keeps swipes within 30 degrees of
        // horizontal; a move of (-300, 100) normalizes to y of about 0.32 and pages left.
        if(swipe.y > -0.5f && swipe.y < 0.5f)
        {
            if(swipe.x < 0)
            {
                if(SwipeLeft != null)
                    SwipeLeft();
            }
            else
            {
                if(SwipeRight != null)
                    SwipeRight();
            }
        }
    }
}
