/*
 * Plays a named sound through BFAudioManager once the animation reaches startTime percent of its
 * loop. It uses the same play-once and loop re-arm logic as the battle-sound behaviour, but
 * without the UX check.
 */
using UnityEngine;

public class ELSANIA_Play_Sound : StateMachineBehaviour
{
    [Tooltip("Name of sound")]
    public string sound;
    [Tooltip("If animation loops it plays the sound just once")]
    public bool playOnce;
    [Tooltip("Percentage of the current animation"), Range(1, 100)]
    public float startTime;
    private float time;
    private bool played;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        time = startTime * .01f;
        played = false;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // With time 0.5, updates at 0.4, 0.6 (plays), 1.1 (position 0.1, re-arms unless playOnce)
        // and 1.6 play the sound a second time.
        if (stateInfo.normalizedTime % 1 >= time && !played)
        {
            PlaySound();
            played = true;
        }
        else if (!playOnce && played && stateInfo.normalizedTime % 1 <= time)
        {
            played = false;
        }
    }

    void PlaySound()
    {
        BFAudioManager.PlaySound(sound);
    }
}
