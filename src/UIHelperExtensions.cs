/*
 * Extension methods for attaching or disabling BFTooltip, searching children by name, shuffling
 * lists and computing ScrollRect positions. There are also setters that return silently on a null
 * or destroyed receiver, so callers such as Tooltip.Show pass optional references unchecked.
 */
using UnityEngine.Events; 
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using System.Collections.Generic;

using TMPro;

using System;

public static class UIHelperExtensions
{
	#region Tooltips
	public static void AddTooltip(this MonoBehaviour go, string title, string subtitle) => go.gameObject.AddTooltip(title, subtitle);
	/// <summary>
	/// Reuses an existing BFTooltip or adds one, and re-enables it because DisableTooltip only sets
	/// enabled to false.
	/// </summary>
	public static void AddTooltip(this GameObject go, string title, string subtitle)
	{
		var bftt = go.GetComponent<BFTooltip>();
		if (bftt == null)
			bftt = go.AddComponent<BFTooltip>();
		bftt.enabled = true;
		bftt.Setup(new BFTooltip.SetupState { Title = title, Subtitle = subtitle });
	}

	public static void DisableTooltip(this GameObject go)
	{
		var tt = go.GetComponent<BFTooltip>();
		if(tt!=null)
			tt.enabled = false;
	}

	public static void DisableTooltip(this MonoBehaviour go) => go.gameObject.DisableTooltip();
	#endregion

	/// <summary>
	/// Depth-first search over every child, active or not. Each child's name is checked before its
	/// subtree, so the first match in hierarchy order wins, and null is returned when nothing
	/// matches.
	/// </summary>
	public static GameObject Find(this Transform transform, string name, bool includeInactive)
	{
		int count = transform.childCount;
		for (var i = 0; i < count; i++)
		{
			var child = transform.GetChild(i);
			if (child.name == name)
			{
				return child.gameObject;
			}

			var r = child.Find(name, true);
			if (r != null)
			{
				return r;
			}
		}

		return null;
	}

	/// <summary>
	/// In-place Fisher–Yates shuffle: each slot n, from Count-1 down to 1, swaps with a random
	/// index from 0 to n. Lists of zero or one item stay unchanged.
	/// </summary>
	public static void Shuffle<t>(this List<t> goList)
	{
		var random = new System.Random();
		var n = goList.Count;

		while (n > 1)
		{
			n--;
			var k = random.Next(n + 1);
			var value = goList[k];
			goList[k] = goList[n];
			goList[n] = value;
		}
	}

	#region UI
	/// <summary>
	/// A null sprite leaves the current sprite in place.
	/// </summary>
	public static void SetSprite(this Image text, Sprite sprite)
	{
		if (text == null || sprite == null)
			return;

		text.sprite = sprite;
	}

	public static void SetColor(this Image image, Color color)
	{
		if (image == null)
			return;

		image.color = color;
	}

	public static void SetColor(this TextMeshProUGUI text, Color color)
	{
		if (text == null)
			return;
		text.color = color;
	}

	public static void SetText(this TextMeshProUGUI text, string message)
	{
		if (text == null || message == null)
			return;
		text.text = message;
	}

	public static void SetText(this TextMeshPro text, string message)
	{
		if (text == null || message == null)
			return;
		text.text = message;
	}

	public static void SetText(this TMP_InputField text, string message)
	{
		if (text == null || message == null)
			return;
		text.text = message;
	}

    /// <summary>
    /// Returns a value and does not scroll. The target's world offset is divided by the scrollable
    /// range (content size minus viewport size) and added to the current position; for example,
    /// 2000 content, 1000 viewport, offset 250 and current 0.2 give 0.45.
    /// </summary>
    public static Vector2 GetTargetNormalizedPosition(this ScrollRect scrollRect, RectTransform target)
    {
        RectTransform sr = (RectTransform)scrollRect.transform;

        RectTransform content = scrollRect.content;

        // target's horizontal center in the `scrollRect.transform` coordinate
        float xInSR = -(scrollRect.transform.position.x - target.position.x);

        float srWidth = sr.rect.width * scrollRect.transform.lossyScale.x;
        float contentWidth = content.rect.width * content.transform.lossyScale.x;
        float xNormalized = xInSR / (contentWidth - srWidth);

        float horizontalNormalizedPosition = Mathf.Clamp(scrollRect.horizontalNormalizedPosition + xNormalized, 0, 1);


        // target's vertical center in the `scrollRect.transform` coordinate
        float yInSR = scrollRect.transform.position.y - target.position.y;

        float srHeight = sr.rect.height * scrollRect.transform.lossyScale.y;
        float contentHeight = content.rect.height * content.transform.lossyScale.y;
        float yNormalized = yInSR / (contentHeight - srHeight);

        // The vertical step is subtracted because yInSR grows as the target moves down, while a
        // vertical normalized position of 1 is the top.
        float verticalNormalizedPosition = Mathf.Clamp(scrollRect.verticalNormalizedPosition - yNormalized, 0, 1);


        return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
    }

    #region SetActive
    public static void SetGameObjectActive(this Transform transform, bool active)
    {
        if (transform == null || transform.gameObject == null)
            return;

        transform.gameObject.SetActive(active);
    }
    public static void SetGameObjectActive(this Component component, bool active)
	{
		if (component == null || component.gameObject == null)
			return;
		component.gameObject.SetActive(active);
	}

	public static void SetGameObjectActive(this GameObject gameObject, bool active)
	{
		if (gameObject == null)
			return;
		gameObject.SetActive(active);
	}
	#endregion

	#endregion
}
