// Stand-in for the screen-space ambient occlusion component (SSAOBoss) on the game's cameras. Nothing
// is rendered; it holds the settings the game copies between cameras.
using UnityEngine;

/// <summary>
/// Ambient occlusion settings of a camera.
/// </summary>
public class SSAOBoss : MonoBehaviour
{
    /// <summary>Sample count level.</summary>
    public int Samples;
    /// <summary>Resolution divider of the occlusion pass.</summary>
    public int Downsampling;
    public float Radius;
    public float Intensity;
    public float Distance;
    public float Bias;
    /// <summary>How much scene brightness reduces occlusion.</summary>
    public float LumContribution;
    public Color OcclusionColor;
    /// <summary>Depth beyond which no occlusion is drawn.</summary>
    public float CutoffDistance;
    public float CutoffFalloff;
    /// <summary>Blur mode index; 0 is none.</summary>
    public int Blur;
    public bool BlurDownsampling;
}
