/*
 * On entering the state, applies the chosen Action to the particle effects under the animator's
 * object. Only Destroy and Stop are handled in the switch; the other values leave the effects as
 * they are.
 */
using UnityEngine;

public class ELSANIA_ParticleSystems : StateMachineBehaviour
{
   
    public enum Action
    {
        Destroy,
        Stop,
        StopNClear,
        Pause,
        Play,
    }
    public Action action;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        switch (action)
        {
            case Action.Destroy:
                DestroyParticles(animator);
                break;
            case Action.Stop:
                StopParticles(animator);
                break;
        }
    }

    /// <summary>
    /// Looks only at direct children, not deeper ones, and matches names containing "FX_".
    /// Object.Destroy takes effect after the current update, so the child list does not change
    /// during the loop.
    /// </summary>
    void DestroyParticles(Animator anim)
    {
        foreach (Transform child in anim.gameObject.transform)
        {
            if (child.name.Contains("FX_"))
            {
                Destroy(child.gameObject);
            }
        }
    }

    void StopParticles(Animator anim)
    {
        // Collects particle systems on the animator's object and its active descendants; each one
        // stops emitting, with its children, while particles already alive finish.
        ParticleSystem[] particles = anim.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem part in particles)
        {
            part.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
    }
}
