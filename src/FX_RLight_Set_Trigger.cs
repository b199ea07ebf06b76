/*
 * Fires one animator trigger on the active terrain light after delay seconds. Start captures the
 * light only when there is an active UX with a terrain visual. SetTrigger then picks the Flash or
 * DarkenWorld hash and sets it only if the light has an active, enabled Animator that declares
 * that parameter; in any other setup it does nothing.
 */
using EVVONEX.Anvil;
using UnityEngine;

public class FX_RLight_Set_Trigger : MonoBehaviour {

    public enum Trigger
    {
        Flash,
        DarkenWorld,
    };

    public Trigger trigger;
    public float delay;

    /// <summary>
    /// Hashes are computed once per instance, so SetTrigger passes ints instead of strings.
    /// </summary>
    private int flashAnimTrigger = BFAnimatorUtils.StringToHash("Flash");
    private int darkAnimTrigger = BFAnimatorUtils.StringToHash("DarkenWorld");

    private Light rLight;
    private Animator rAnim;
    private int triggerID;

    void Start()
    {
        if (Anvil.ActiveUX == null)
        {
            return;
        }

        if (Anvil.ActiveUX.TerrainVisual == null)
        {
            return;
        }

        rLight = Anvil.ActiveUX.TerrainVisual.ActiveLight;
        LeanTween.delayedCall(delay, SetTrigger);
    }

    void SetTrigger()
    {
        if (rLight != null)
        {
            rAnim = rLight.GetComponent<Animator>();
            if (rAnim != null && rAnim.isActiveAndEnabled)
            {
                switch (trigger)
                {
                    case Trigger.Flash:
                        triggerID = flashAnimTrigger;
                        break;
                    case Trigger.DarkenWorld:
                        triggerID = darkAnimTrigger;
                        break;
                }

                if (ELSANIA_Prefab.HasParameter(rAnim, triggerID))
                {
                    rAnim.SetTrigger(triggerID);
                }
            }
        }
    }
}
