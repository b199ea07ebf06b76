/*
 * Draws nothing by clearing its mesh, yet its rect still receives UI raycasts.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Transparent buttons.
/// </summary>

[ExecuteInEditMode]
public class InvisibleImage : Graphic
{
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
