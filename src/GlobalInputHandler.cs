/*
 * Polls input each frame and reports the start or end of a press to UIManager. On touch devices it
 * uses the first touch that began or ended. Otherwise it uses the left mouse button.
 */
using UnityEngine;

using EVVONEX.Anvil;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RTS.ProtoData;


/// <summary>
/// Manages Input
/// </summary>

public class GlobalInputHandler : MonoBehaviour
{
    private float mTouchStartTime;

    private void Update()
    {
        bool touchBegan = false;
        bool touchEnded = false;
        Vector2 touchOrigin = Vector2.zero;
        
        if (Input.touchSupported)
        {
            // Check for the first touch
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch t = UnityEngine.Input.GetTouch(i);

                if (t.phase == TouchPhase.Began)
                {
                    touchBegan = true;
                    touchOrigin = t.position;
                    break;
                }

                if (t.phase == TouchPhase.Ended)
                {
                    touchEnded = true;
                    touchOrigin = t.position;
                    break;
                }
            }            
        }
        else
        {
            touchBegan = Input.GetMouseButtonDown(0);
            touchEnded = Input.GetMouseButtonUp(0);
            touchOrigin = Input.mousePosition;
        }

        // If a mouse press and release land in the same frame, only InputStarted is reported.
        if (touchBegan)
        {
            UIManager.Instance.InputStarted();
        }
        else if(touchEnded)
        {
            UIManager.Instance.InputCompleted();
        }
    }
}
