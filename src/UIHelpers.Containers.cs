using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class UIHelpers
{
    /// <summary>
    /// Makes the container show count items: its children are reused in order, made from the prefab
    /// where there are too few, and the ones left over are hidden. Returns the shown children.
    /// </summary>
    public static List<Transform> SetupContainer(GameObject prefab, GameObject parent, int count)
    {
        Transform container = parent.transform;
        int total = Math.Max(count, container.childCount);
        List<Transform> shown = new List<Transform>();
        for (int i = 0; i < total; i++)
        {
            Transform child = i < container.childCount
                ? container.GetChild(i)
                : UnityEngine.Object.Instantiate(prefab, container, false).transform;
            bool used = i < count;
            child.gameObject.SetActive(used);
            if (used)
            {
                shown.Add(child);
            }
        }
        return shown;
    }

    /// <summary>
    /// Shows one item per data entry in the container (as SetupContainer with a count) and sets each
    /// up with its entry. Returns the shown children.
    /// </summary>
    public static List<Transform> SetupContainer<TItem, TData>(GameObject prefab, GameObject parent, IEnumerable<TData> data, Action<TItem, TData> setup) where TItem : Component
    {
        List<TData> entries = new List<TData>(data);
        List<Transform> shown = SetupContainer(prefab, parent, entries.Count);
        for (int i = 0; i < entries.Count; i++)
        {
            if (setup != null)
            {
                setup(shown[i].GetComponent<TItem>(), entries[i]);
            }
        }
        return shown;
    }
}
