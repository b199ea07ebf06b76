/*
 * Moves a projectile visual along an arc from StartPos to EndPos over a window of simulation game
 * time. Each Update can retarget the end point to a tracked object, then works out progress from
 * the time remaining. It lerps the position, lifts it by a sine arc and turns the visual toward
 * its motion. It sets Complete once the time passes EndTime.
 */
using System;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.UX.RTS;
using UnityEngine;

public class RTSBattleProjectileUx : RTSBaseObjectUX {
    private const float cImpactThreshold = 0.1f;
    public GameObject TargetGO;
    public Vector3 EndPos;
    public Vector3 StartPos;
    public Vector3 TargetOffset;
    public TimeSpan StartTime;
    public TimeSpan EndTime;
    public float ArcHeight;
    public bool Complete;
    public bool TrackTarget;
    public RTSSimulation mSimulation;

    public override void CleanUp() {
        TargetGO = null;
        base.CleanUp();
    }

    public override void Update() {
        base.Update();
        if (Visual == null)
            return;
        if (TargetGO != null && TrackTarget) {
            EndPos = TargetGO.transform.position + TargetOffset;
        }
        if (mSimulation.CurrentFractionalGameTime > EndTime) {
            Complete = true;
        }
        // A zero-length window would divide by zero, so the projectile is marked complete at once.
        long timeLength = (EndTime - StartTime).Ticks;
        if (timeLength == 0) {
            Complete = true;
            return;
        }
        // lt is the fraction of the window that has passed: with a start of 0, an end of 100 ticks
        // and a current time of 25, it is 1 - 75/100 = 0.25.
        var lt = 1f - ((float) (EndTime - mSimulation.CurrentFractionalGameTime).Ticks /
                       (float) timeLength);
        var newPosition = Vector3.Lerp(StartPos, EndPos, lt);
        // Once the projectile is complete, its position is no longer updated.
        if (Complete) {
            lt = Mathf.Max(lt, -0.5f);
            return;
        } else {
            // sin(pi * lt) is 0 at both ends and 1 halfway, so the peak height is ArcHeight; at lt
            // = 0.25 it is about 0.71.
            var h = (float) Math.Sin(Math.PI * lt);
            newPosition.y += ArcHeight * h;
        }
        var transform = Visual.transform;

        if (transform.position != newPosition) {
            // The heading is taken from the step between the old and new positions, before the
            // move is applied.
            var pointingDir = (newPosition - transform.position).normalized;
            if (pointingDir.magnitude > 1E-05f) {
                var rotation = Quaternion.LookRotation(pointingDir);
                Visual.transform.rotation = rotation;
            }
        }
        if (newPosition.IsNaN())
            return;
        transform.position = newPosition;
    }
}
