using System;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;
using UnityEngine.UI;

public static partial class UIHelpers
{
    /// <summary>How long SpreadOut takes to move items to their places when asked to animate.</summary>
    private const float cSpreadOutTime = 0.3f;

    /// <summary>
    /// Lays items out in a fan around a centre point, in their order from left to right:
    /// xSpacing apart, the middle raised by arcHeight above the ends (a parabola), each step from
    /// the middle lowered by yStep, and each tilted by angleStep degrees per step away from the
    /// middle (leaning outwards). Without animate the items are placed at once, so their new
    /// position and rotation can be read back straight away; with it they are tweened there.
    /// </summary>
    public static void SpreadOut(List<Transform> items, Vector3 center, float xSpacing, float arcHeight, float yStep, float angleStep, bool animate = false)
    {
        int count = items.Count;
        float middle = (count - 1) * 0.5f;
        for (int i = 0; i < count; i++)
        {
            Transform item = items[i];
            float offset = i - middle;
            float arc = middle > 0f ? 1f - (offset / middle) * (offset / middle) : 1f;
            Vector3 position = new Vector3(center.x + offset * xSpacing, center.y + arcHeight * arc - yStep * Mathf.Abs(offset), center.z);
            Vector3 rotation = new Vector3(0f, 0f, -angleStep * offset);
            if (animate)
            {
                LeanTween.move(item.gameObject, position, cSpreadOutTime).setEase(LeanTweenType.easeOutQuad);
                LeanTween.rotateLocal(item.gameObject, rotation, cSpreadOutTime).setEase(LeanTweenType.easeOutQuad);
            }
            else
            {
                item.position = position;
                item.localEulerAngles = rotation;
            }
        }
    }

    /// <summary>
    /// Tweens a card to a local position and local rotation (Euler angles), each over its own time
    /// and ease, both starting after delay; onComplete runs when the longer of the two ends.
    /// </summary>
    public static void MoveRotateCard(GameObject card, Vector3 localRotation, Vector3 localPosition, float moveTime, float rotateTime, float delay, LeanTweenType moveEase, LeanTweenType rotateEase, Action onComplete = null)
    {
        LTDescr move = LeanTween.moveLocal(card, localPosition, moveTime).setDelay(delay).setEase(moveEase);
        LTDescr rotate = LeanTween.rotateLocal(card, localRotation, rotateTime).setDelay(delay).setEase(rotateEase);
        if (onComplete != null)
        {
            (moveTime >= rotateTime ? move : rotate).setOnComplete(onComplete);
        }
    }

    /// <summary>
    /// Where a world point shows, seen through the terrain's camera, as a point in the local space
    /// of a UI parent (for an anchored position under it). Without a terrain camera the main
    /// camera is used.
    /// </summary>
    public static Vector3 PositionFromWorldObjectCameraSpace(Vector3 worldPosition, BuilderTerrain terrain, Transform parent)
    {
        Camera camera = terrain != null && terrain.ActiveCamera != null ? terrain.ActiveCamera : Camera.main;
        Vector3 screen = WorldToScreenPoint(camera, worldPosition);
        RectTransform rect = parent as RectTransform;
        Vector3 world = screen;
        if (rect != null)
        {
            RectTransformUtility.ScreenPointToWorldPointInRectangle(rect, screen, null, out world);
        }
        Vector3 local = parent.InverseTransformPoint(world);
        return new Vector3(local.x, local.y, 0f);
    }

    /// <summary>
    /// Shows a god's picture (a UI sprite by name) in an image placed at an anchor preset of its
    /// parent, with its pivot at the matching preset so it sits inside that edge or corner.
    /// </summary>
    public static void SetGodImage(Image image, string spriteName, ProtoDialog.AnchorPresets anchor, ProtoDialog.PivotPresets pivot)
    {
        image.sprite = UIManager.GetUISpriteByName(spriteName);
        RectTransform rect = image.rectTransform;
        rect.SetAnchor(anchor);
        rect.pivot = PivotPoint(pivot);
        rect.anchoredPosition = Vector2.zero;
    }

    private static Vector2 PivotPoint(ProtoDialog.PivotPresets pivot)
    {
        switch (pivot)
        {
            case ProtoDialog.PivotPresets.TopLeft: return new Vector2(0f, 1f);
            case ProtoDialog.PivotPresets.TopCenter: return new Vector2(0.5f, 1f);
            case ProtoDialog.PivotPresets.TopRight: return new Vector2(1f, 1f);
            case ProtoDialog.PivotPresets.MiddleLeft: return new Vector2(0f, 0.5f);
            case ProtoDialog.PivotPresets.MiddleRight: return new Vector2(1f, 0.5f);
            case ProtoDialog.PivotPresets.BottomLeft: return new Vector2(0f, 0f);
            case ProtoDialog.PivotPresets.BottomCenter: return new Vector2(0.5f, 0f);
            case ProtoDialog.PivotPresets.BottomRight: return new Vector2(1f, 0f);
            default: return new Vector2(0.5f, 0.5f);
        }
    }
}
