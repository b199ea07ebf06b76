/*
 * Plays a named composite sound at the animator's transform once a set fraction of each animation
 * loop has passed, but only while the active UX is the RTS battle mode UX. Entering the state
 * resets the threshold and the played flag. With playOnce off, it re-arms whenever a new loop
 * starts below the threshold.
 */
using UnityEngine;

public class ELSANIA_Play_Battle_Sound : StateMachineBehaviour
{
    [Tooltip("Name of sound")]
    public string sound;
    [Tooltip("If animation loops it plays the sound just once")]
    public bool playOnce;
    [Tooltip("Percentage of the current animation"), Range(1, 100)]
    public float startTime;
    private float time;
    private bool played;

    GameObject obj;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // startTime is a percentage, so 25 becomes 0.25 of a loop.
        time = startTime * .01f;
        played = false;
        obj = animator.gameObject;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // normalizedTime % 1 is the position within the current loop; for example, 2.3 gives 0.3.
        if (stateInfo.normalizedTime % 1 >= time && !played)
        {
            PlaySoundBattle();
            played = true;
        }
        else if (!playOnce && played && stateInfo.normalizedTime % 1 <= time)
        {
            // Re-arms on the first update where the loop position is back at or below the
            // threshold, so the next loop plays the sound again.
            played = false;
        }
    }

    void PlaySoundBattle()
    {
        var ux = EVVONEX.Anvil.Anvil.ActiveUX as EVVONEX.UX.RTS.RTSBattleModeUX;
        if (ux != null)
        {
            BFAudioManager.PlayCompositeSound(sound, obj.transform);
        }
    }
}
