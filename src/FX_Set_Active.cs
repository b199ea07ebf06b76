/*
 * After delay seconds, activates or deactivates each non-null object in fx according to setActive.
 */
using System.Collections.Generic;
using UnityEngine;

public class FX_Set_Active : MonoBehaviour
{
    public List<GameObject> fx;
    public float delay;
    public enum SetActive { True, False };
    public SetActive setActive;
    bool active;

    void Start()
    {
        // Resolved once here, so later changes to setActive do not affect the scheduled call.
        active = (setActive == SetActive.True) ? true : false;

        LeanTween.delayedCall(delay, (f) =>
        {
            for(int i = 0; i < fx.Count; i++)
            {
                if(fx[i] != null)
                {
                    fx[i].gameObject.SetActive(active);
                }
            }
        });
    }
}
