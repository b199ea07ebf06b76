/*
 * Flips through a set of objects as animation frames, keeping one visible at a time and picking
 * the next either in order with wraparound or at random. Update advances a frame each time the
 * accumulated time reaches Speed. When Duration is non-negative, a countdown stops playback and
 * hides the current frame.
 */
using UnityEngine;

public class SpriteAnim : MonoBehaviour
{
    public GameObject[] Frames;
    public bool Active;
    public float Speed = 1.0f;
    public float Duration = -1;
    public bool RandomFrames;
    public bool Loop;

    private float timer;
    private float remainingTime;
    private int currentFrame;

    public bool ResetAnim;

    void Start()
    {
    }

    void Update()
    {
        if (ResetAnim)
        {
            ResetAnim = false;
            Reset();
        }

        // A negative Duration turns off the time limit; otherwise Reset or Play must set
        // remainingTime first, since it starts at zero.
        if (Duration >= 0)
        {
            remainingTime -= Time.deltaTime;
            if (remainingTime <= 0)
            {
                Active = false;
                Frames[currentFrame].SetActive(false);
            }
        }

        if (Active)
        {
            timer += Time.deltaTime;
            // Speed is seconds per frame, so 0.25 shows four frames a second; resetting the timer
            // to zero drops any overshoot.
            if (timer >= Speed)
            {
                AdvanceFrame();
                timer = 0;
            }
        }
    }

    public void Reset()
    {
        currentFrame = 0;
        remainingTime = Duration;
        timer = 0;
    }

    public void AdvanceFrame()
    {
        Frames[currentFrame].SetActive(false);

        if (RandomFrames)
        {
            currentFrame = Random.Range(0, Frames.Length);
        }
        else
        {
            currentFrame ++;
            if (currentFrame >= Frames.Length)
            {
                currentFrame = 0;
            }
        }        

        Frames[currentFrame].SetActive(true);
    }

    public void Play()
    {
        if (remainingTime <= 0)
        {
            remainingTime = Duration;
        }
        Active = true;
    }

    public void Stop()
    {
        Active = false;
    }
}
