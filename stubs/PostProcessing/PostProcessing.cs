// Stand-in for the camera post-processing component (PostProcessing) that the game's camera prefabs
// carry. Nothing is rendered; its settings can be copied from another camera's component.
using System.Reflection;
using UnityEngine;

/// <summary>
/// A camera's post-processing effect stack.
/// </summary>
public class PostProcessing : MonoBehaviour
{
    /// <summary>
    /// Takes over the other component's settings: its enabled state and every public field.
    /// </summary>
    public void CopySettings(PostProcessing other)
    {
        if (other == null)
        {
            return;
        }
        enabled = other.enabled;
        foreach (FieldInfo field in typeof(PostProcessing).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
        {
            field.SetValue(this, field.GetValue(other));
        }
    }
}
