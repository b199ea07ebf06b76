/*
 * Finds a child Animator and, after delay seconds, fires the Garrison or Glow trigger selected by
 * trigger, but only if the Animator has that parameter.
 */
using UnityEngine;

public class FX_Set_Trigger : MonoBehaviour
{
    public enum Trigger { Garrison, Glow };
    public Trigger trigger;
    public float delay;

    Animator anim;
    int triggerId;
    /// <summary>
    /// Both hashes are computed when the component is constructed, before Start picks one of them.
    /// </summary>
    int garrisonAnimTrigger = BFAnimatorUtils.StringToHash("Garrison");
    int glowAnimTrigger = BFAnimatorUtils.StringToHash("Glow");

    void Start()
    {
        anim = gameObject.GetComponentInChildren<Animator>();
        if (anim == null) { return; }

        switch (trigger)
        {
            case Trigger.Garrison: triggerId = garrisonAnimTrigger; break;
            case Trigger.Glow: triggerId = glowAnimTrigger; break;
        }

        LeanTween.delayedCall(delay, SetTrigger);
    }

    void SetTrigger()
    {
        if(anim != null && ELSANIA_Prefab.HasParameter(anim, triggerId))
        {
            anim.SetTrigger(triggerId);
        }
    }

}
