using UnityEngine;

/// <summary>
/// Marks a light set under the BFLightingManager; the manager finds its render settings by the set's name.
/// </summary>
public class BFRenderSettings : MonoBehaviour
{
}
