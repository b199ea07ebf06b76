// Stand-in for LeanTween's LTBezierPath: the control points of a cubic bezier path for LeanTween.move.
using UnityEngine;

/// <summary>
/// Bezier path points in groups of four: start, control near the end, control near the start, end.
/// </summary>
public class LTBezierPath
{
    /// <summary>The path's points, as given.</summary>
    public Vector3[] pts;

    public LTBezierPath(Vector3[] pts_)
    {
        pts = pts_;
    }
}
