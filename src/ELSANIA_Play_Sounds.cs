/*
 * Plays every non-null name in sounds through BFAudioManager in the same update once the animation
 * loop reaches startTime percent. Unless playOnce is set, it plays them again on each later loop.
 * Entering the state clears the played flag.
 */
using UnityEngine;

public class ELSANIA_Play_Sounds : StateMachineBehaviour
{
    [Tooltip("Name of sounds")]
    public string[] sounds;
    [Tooltip("If animation loops it plays the sound just once")]
    public bool playOnce;
    [Tooltip("Percentage of the current animation"), Range(1, 100)]
    public float startTime;
    private float time;
    private bool played;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Range(1, 100) keeps time between 0.01 and 1; for example, 40 gives 0.4.
        time = startTime * .01f;
        played = false;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!played && stateInfo.normalizedTime % 1 >= time)
        {
            PlaySounds();
            played = true;
        }
        else if (!playOnce && played && stateInfo.normalizedTime % 1 <= time)
        {
            // The reset happens on the first update whose loop position is at or below time, which
            // arms the next loop.
            played = false;
        }
    }

    void PlaySounds()
    {
        // sounds must be assigned; null entries are skipped, and all the other sounds start
        // together.
        for (int i = 0; i < sounds.Length; i++)
        {
            if (sounds[i] != null)
            {
                BFAudioManager.PlaySound(sounds[i]);
            }
        }
    }
}
