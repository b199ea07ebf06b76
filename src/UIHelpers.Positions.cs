using UnityEngine;

public static partial class UIHelpers
{
    /// <summary>
    /// Where a world point shows on the screen, at depth 0 (a screen-space canvas's world position).
    /// </summary>
    public static Vector3 WorldToScreenPoint(Camera camera, Vector3 worldPosition)
    {
        Vector3 screen = camera.WorldToScreenPoint(worldPosition);
        return new Vector3(screen.x, screen.y, 0f);
    }

    /// <summary>
    /// The screen position of a world point moved by an offset given in canvas units (so it keeps
    /// its size on the canvas of the UI element placed there whatever the screen).
    /// </summary>
    public static Vector3 PositionOffsetFromWorldPosition(Camera camera, Vector3 worldPosition, Transform uiElement, Vector3 offset)
    {
        Canvas canvas = uiElement != null ? uiElement.GetComponentInParent<Canvas>() : null;
        float scale = canvas != null ? canvas.scaleFactor : 1f;
        return WorldToScreenPoint(camera, worldPosition) + offset * scale;
    }

    /// <summary>PositionOffsetFromWorldPosition for the position of a scene object.</summary>
    public static Vector3 PositionOffsetFromGameObject(Camera camera, GameObject target, Transform uiElement, Vector3 offset)
    {
        return PositionOffsetFromWorldPosition(camera, target.transform.position, uiElement, offset);
    }

    /// <summary>PositionOffsetFromWorldPosition for the position of a world object's visual.</summary>
    public static Vector3 PositionOffsetFromWorldObject(Camera camera, Component visual, Transform uiElement, Vector3 offset)
    {
        return PositionOffsetFromWorldPosition(camera, visual.transform.position, uiElement, offset);
    }
}
