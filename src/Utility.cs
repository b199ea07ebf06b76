using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers and extension methods on engine objects, declared in the global namespace so every file
/// of the game sees them without a using; called both as Utility.GetNamedChild(go, name) and as
/// go.GetNamedChild(name).
/// </summary>
public static class Utility
{
	/// <summary>
	/// The nearest descendant of root (inactive ones included) with the given name, searching level
	/// by level; null when there is none. Root itself is not a candidate.
	/// </summary>
	public static GameObject GetNamedChild(this GameObject root, string name)
	{
		if (root == null)
		{
			return null;
		}
		Queue<Transform> open = new Queue<Transform>();
		open.Enqueue(root.transform);
		while (open.Count > 0)
		{
			Transform parent = open.Dequeue();
			for (int i = 0; i < parent.childCount; i++)
			{
				Transform child = parent.GetChild(i);
				if (child.gameObject.name == name)
				{
					return child.gameObject;
				}
				open.Enqueue(child);
			}
		}
		return null;
	}

	/// <summary>The nearest descendant of the component's object with the given name (see above).</summary>
	public static GameObject GetNamedChild(this Component root, string name)
	{
		return root == null ? null : GetNamedChild(root.gameObject, name);
	}

	/// <summary>The component T on the named descendant; null when the child or the component is missing.</summary>
	public static T GetNamedChild<T>(this GameObject root, string name) where T : Component
	{
		GameObject child = GetNamedChild(root, name);
		return child == null ? null : child.GetComponent<T>();
	}

	/// <summary>Moves the object (and with recursive all its descendants) to the named layer.</summary>
	public static void SetLayer(this GameObject gameObject, string layerName, bool recursive = false)
	{
		int layer = LayerMask.NameToLayer(layerName);
		gameObject.layer = layer;
		if (recursive)
		{
			foreach (Transform child in gameObject.transform)
			{
				SetLayer(child.gameObject, layerName, true);
			}
		}
	}

	/// <summary>The component T on the object, else on a descendant, else on an ancestor; null when none has it.</summary>
	public static T FindComponent<T>(this GameObject gameObject) where T : Component
	{
		T found = gameObject.GetComponent<T>();
		if (found == null)
		{
			found = gameObject.GetComponentInChildren<T>(true);
		}
		if (found == null)
		{
			found = gameObject.GetComponentInParent<T>();
		}
		return found;
	}

	public static RectTransform AsRectTransform(this Transform transform)
	{
		return transform as RectTransform;
	}

	/// <summary>Stretches the rect over its whole parent: anchors at the corners, no offsets.</summary>
	public static void SetAnchorsToFill(this RectTransform rectTransform)
	{
		rectTransform.anchorMin = Vector2.zero;
		rectTransform.anchorMax = Vector2.one;
		rectTransform.offsetMin = Vector2.zero;
		rectTransform.offsetMax = Vector2.zero;
	}

	public static bool IsNaN(this Vector3 vector)
	{
		return float.IsNaN(vector.x) || float.IsNaN(vector.y) || float.IsNaN(vector.z);
	}
}
