/*
 * Checks SpriteAnim, which shows one frame object at a time by toggling activeSelf as the
 * EngineLoop runs. NewAnim builds the frames with only the first one visible. ShownFrame reads
 * back which frame is active, or -1 when none is.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests.Behaviours
{
    [Collection("EngineLoop")]
    public class SpriteAnimTests : IDisposable
    {
        public SpriteAnimTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        static SpriteAnim NewAnim(int frames)
        {
            SpriteAnim anim = new GameObject("Anim").AddComponent<SpriteAnim>();
            anim.Frames = new GameObject[frames];
            for (int i = 0; i < frames; i++)
            {
                anim.Frames[i] = new GameObject("Frame" + i);
                // Only frame 0 starts visible, which matches what the component shows before its
                // first change.
                anim.Frames[i].SetActive(i == 0);
            }
            // Speed is the number of seconds each frame stays on screen.
            anim.Speed = 0.5f;
            return anim;
        }

        static int ShownFrame(SpriteAnim anim)
        {
            // FindIndex returns -1 when no frame is active. The tests use this to detect a hidden
            // animation.
            return Array.FindIndex(anim.Frames, f => f.activeSelf);
        }

        [Fact]
        public void ShowsTheNextFrameEverySpeedSecondsAndWrapsAround()
        {
            SpriteAnim anim = NewAnim(3);
            anim.Play();

            // At 0.3 s no full 0.5 s period has passed, so frame 0 remains.
            EngineLoop.Step(0.3f);
            Assert.Equal(0, ShownFrame(anim));
            EngineLoop.Step(0.3f);
            Assert.Equal(1, ShownFrame(anim));
            // Two more periods take the total to 1.6 s, which is past frame 2, and the animation
            // wraps to frame 0.
            EngineLoop.Step(0.5f);
            EngineLoop.Step(0.5f);
            Assert.Equal(0, ShownFrame(anim));
        }

        [Fact]
        public void StopsAndHidesItsFrameWhenTheDurationRunsOut()
        {
            SpriteAnim anim = NewAnim(3);
            // A Duration of 1.2 s falls between the 1.0 s and 1.5 s checks below.
            anim.Duration = 1.2f;
            anim.ResetAnim = true;
            anim.Play();

            EngineLoop.Step(0.5f);
            EngineLoop.Step(0.5f);
            Assert.Equal(2, ShownFrame(anim));
            EngineLoop.Step(0.5f);

            // At 1.5 s the duration has run out, so the animation stops and hides every frame.
            Assert.False(anim.Active);
            Assert.Equal(-1, ShownFrame(anim));
        }

        [Fact]
        public void PlaysForItsDurationWhenStartedWithoutAReset()
        {
            SpriteAnim anim = NewAnim(3);
            anim.Duration = 1.2f;
            anim.Play();

            EngineLoop.Step(0.5f);
            // At 1.0 s, still inside the 1.2 s duration, it is active and showing frame 2.
            EngineLoop.Step(0.5f);

            Assert.True(anim.Active);
            Assert.Equal(2, ShownFrame(anim));
        }
    }
}
