using System;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using UnityEngine;

/// <summary>
/// Extension forms of the screens' helpers: the UIHelpers conversions called on the value itself,
/// the data colour as an engine colour, and anchor presets and the bump on a RectTransform.
/// </summary>
public static class UIExtensions
{
    /// <summary>
    /// The sim-safe data colour as an engine colour, channel by channel.
    /// </summary>
    public static Color ToUnityColor(this BFColor color)
    {
        return new Color(color.r.ToFloat(), color.g.ToFloat(), color.b.ToFloat(), color.a.ToFloat());
    }

    /// <summary>
    /// "RRGGBB" or "RRGGBBAA" as a colour, as UIHelpers.HexToColor reads it.
    /// </summary>
    public static Color HexToColor(this string hex)
    {
        return UIHelpers.HexToColor(hex);
    }

    /// <summary>
    /// The duration as UIHelpers.ToTimeString writes it.
    /// </summary>
    public static string ToTimeString(this TimeSpan span)
    {
        return UIHelpers.ToTimeString(span);
    }

    /// <summary>
    /// Milliseconds since the Unix epoch as a local date in the given format (UIHelpers.ToDateString).
    /// </summary>
    public static string ToDateString(this long millisecondsSinceEpoch, string format)
    {
        return UIHelpers.ToDateString(millisecondsSinceEpoch, format);
    }

    /// <summary>
    /// Puts the anchors (and, for the fixed presets, keeps the rect's size) at a preset place of the
    /// parent: a corner, an edge centre, the middle, or stretched along an edge or over the whole.
    /// </summary>
    public static void SetAnchor(this RectTransform rectTransform, ProtoDialog.AnchorPresets preset)
    {
        Vector2 min;
        Vector2 max;
        switch (preset)
        {
            case ProtoDialog.AnchorPresets.TopLeft: min = max = new Vector2(0f, 1f); break;
            case ProtoDialog.AnchorPresets.TopCenter: min = max = new Vector2(0.5f, 1f); break;
            case ProtoDialog.AnchorPresets.TopRight: min = max = new Vector2(1f, 1f); break;
            case ProtoDialog.AnchorPresets.MiddleLeft: min = max = new Vector2(0f, 0.5f); break;
            case ProtoDialog.AnchorPresets.MiddleCenter: min = max = new Vector2(0.5f, 0.5f); break;
            case ProtoDialog.AnchorPresets.MiddleRight: min = max = new Vector2(1f, 0.5f); break;
            case ProtoDialog.AnchorPresets.BottomLeft: min = max = new Vector2(0f, 0f); break;
            case ProtoDialog.AnchorPresets.BottonCenter: min = max = new Vector2(0.5f, 0f); break;
            case ProtoDialog.AnchorPresets.BottomRight: min = max = new Vector2(1f, 0f); break;
            case ProtoDialog.AnchorPresets.BottomStretch: min = new Vector2(0f, 0f); max = new Vector2(1f, 0f); break;
            case ProtoDialog.AnchorPresets.VertStretchLeft: min = new Vector2(0f, 0f); max = new Vector2(0f, 1f); break;
            case ProtoDialog.AnchorPresets.VertStretchRight: min = new Vector2(1f, 0f); max = new Vector2(1f, 1f); break;
            case ProtoDialog.AnchorPresets.VertStretchCenter: min = new Vector2(0.5f, 0f); max = new Vector2(0.5f, 1f); break;
            case ProtoDialog.AnchorPresets.HorStretchTop: min = new Vector2(0f, 1f); max = new Vector2(1f, 1f); break;
            case ProtoDialog.AnchorPresets.HorStretchMiddle: min = new Vector2(0f, 0.5f); max = new Vector2(1f, 0.5f); break;
            case ProtoDialog.AnchorPresets.HorStretchBottom: min = new Vector2(0f, 0f); max = new Vector2(1f, 0f); break;
            default: min = new Vector2(0f, 0f); max = new Vector2(1f, 1f); break;
        }
        rectTransform.anchorMin = min;
        rectTransform.anchorMax = max;
    }

    /// <summary>
    /// The bump of UIHelpers.Bump on this rect.
    /// </summary>
    public static void Bump(this RectTransform rectTransform, float delay, Action onComplete)
    {
        UIHelpers.Bump(rectTransform, delay, onComplete);
    }
}
