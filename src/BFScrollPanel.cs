using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A recycling list: only as many rows as fit in the view (plus one) are made from the prefab; as
/// the list scrolls, rows that leave the view are moved to the entries coming in and set up again
/// through SetupObjectFunction(data index, row). Optional category headers sit before the entry at
/// their Index.
/// </summary>
public partial class BFScrollPanel : MonoBehaviour
{
    /// <summary>
    /// A header row before the data entry at Index; Current/Max are shown as a count when not -1.
    /// </summary>
    public class Category
    {
        public int Index;
        public string Name;
        public int Current = -1;
        public int Max = -1;
        public Action Callback;
    }

    /// <summary>One line of the list: a data entry, or a category header.</summary>
    private struct Line
    {
        public int DataIndex;
        public Category Category;
    }

    public ScrollRect Scroll;
    public Transform ContentPanel;
    public GameObject Prefab;
    public GameObject CategoryPrefab;

    /// <summary>The length of one line along the scrolling direction.</summary>
    public float YSpacing = 100f;
    public bool Horizontal;

    public Action<int, Transform> SetupObjectFunction;
    public Action ActionToPerformOnUpdateScroll;

    public IList Data { get; private set; }

    private readonly List<Line> mLines = new List<Line>();
    private readonly Dictionary<int, Transform> mShownRows = new Dictionary<int, Transform>();
    private readonly List<Transform> mFreeRows = new List<Transform>();
    private readonly List<Transform> mFreeCategoryRows = new List<Transform>();
    private readonly HashSet<Transform> mCategoryRows = new HashSet<Transform>();
    private List<Category> mCategories;
    private bool mListening;

    /// <summary>Sets the category header's texts and button (where the header view is built in).</summary>
    partial void SetupCategoryRow(Transform row, Category category);

    protected virtual void Awake()
    {
        Listen();
    }

    private void Listen()
    {
        if (!mListening && Scroll != null)
        {
            mListening = true;
            Scroll.onValueChanged.AddListener(OnScrolled);
        }
    }

    private void OnScrolled(Vector2 position)
    {
        UpdateRows(false);
        if (ActionToPerformOnUpdateScroll != null)
        {
            ActionToPerformOnUpdateScroll();
        }
    }

    /// <summary>
    /// Shows this data (and headers), from the top.
    /// </summary>
    public void SetupObjects(IList data, List<Category> categories = null)
    {
        Listen();
        Data = data;
        mCategories = categories;
        Refresh();
    }

    /// <summary>
    /// Counts the lines anew from the data and sets up every shown row again; resetContent also
    /// scrolls back to the start.
    /// </summary>
    public void Refresh(bool resetContent = true)
    {
        mLines.Clear();
        List<Category> sorted = mCategories != null ? new List<Category>(mCategories) : new List<Category>();
        sorted.Sort((a, b) => a.Index.CompareTo(b.Index));
        int next = 0;
        int count = Data != null ? Data.Count : 0;
        for (int i = 0; i < count; i++)
        {
            while (next < sorted.Count && sorted[next].Index <= i)
            {
                mLines.Add(new Line { DataIndex = -1, Category = sorted[next++] });
            }
            mLines.Add(new Line { DataIndex = i });
        }
        while (next < sorted.Count)
        {
            mLines.Add(new Line { DataIndex = -1, Category = sorted[next++] });
        }

        RectTransform content = ContentPanel as RectTransform;
        if (content != null)
        {
            content.SetSizeWithCurrentAnchors(Horizontal ? RectTransform.Axis.Horizontal : RectTransform.Axis.Vertical, mLines.Count * YSpacing);
        }

        if (resetContent)
        {
            SetOffset(0f);
        }
        UpdateRows(true);
    }

    /// <summary>Scrolls so the data entry at the index is the first line shown.</summary>
    public void ScrollToIndex(int index)
    {
        SetOffset(ClampOffset(LineOfData(index) * YSpacing));
        UpdateRows(false);
        if (ActionToPerformOnUpdateScroll != null)
        {
            ActionToPerformOnUpdateScroll();
        }
    }

    /// <summary>Scrolls to the entry holding the item, gliding there unless animate is false.</summary>
    public void ScrollToItem(object item, bool animate = true)
    {
        int index = Data != null ? Data.IndexOf(item) : -1;
        if (index < 0)
        {
            return;
        }

        if (!animate)
        {
            ScrollToIndex(index);
            return;
        }

        float target = ClampOffset(LineOfData(index) * YSpacing);
        LeanTween.value(gameObject, GetOffset(), target, 0.25f).setOnUpdate((float offset) =>
        {
            SetOffset(offset);
            UpdateRows(false);
        });
    }

    /// <summary>
    /// Slides the shown rows to the places their items have in the new list, then calls back.
    /// </summary>
    public void AnimateToNewPositions(IList newData, float time, LeanTweenType ease, Action onComplete)
    {
        List<KeyValuePair<Transform, int>> moves = new List<KeyValuePair<Transform, int>>();
        foreach (KeyValuePair<int, Transform> shown in mShownRows)
        {
            Line line = mLines[shown.Key];
            if (line.DataIndex < 0)
            {
                continue;
            }
            int newIndex = newData.IndexOf(Data[line.DataIndex]);
            if (newIndex >= 0)
            {
                moves.Add(new KeyValuePair<Transform, int>(shown.Value, newIndex));
            }
        }

        if (moves.Count == 0)
        {
            if (onComplete != null)
            {
                onComplete();
            }
            return;
        }

        int remaining = moves.Count;
        foreach (KeyValuePair<Transform, int> move in moves)
        {
            LeanTween.moveLocal(move.Key.gameObject, LinePosition(move.Value), time).setEase(ease).setOnComplete(() =>
            {
                remaining--;
                if (remaining == 0 && onComplete != null)
                {
                    onComplete();
                }
            });
        }
    }

    /// <summary>Rows made from another prefab from now on; the old rows are dropped.</summary>
    public void SetPrefab(GameObject prefab)
    {
        if (prefab == Prefab)
        {
            return;
        }

        List<int> itemLines = new List<int>();
        foreach (KeyValuePair<int, Transform> shown in mShownRows)
        {
            if (mLines[shown.Key].DataIndex >= 0)
            {
                itemLines.Add(shown.Key);
            }
        }
        foreach (int line in itemLines)
        {
            Destroy(mShownRows[line].gameObject);
            mShownRows.Remove(line);
        }
        foreach (Transform row in mFreeRows)
        {
            Destroy(row.gameObject);
        }
        mFreeRows.Clear();
        Prefab = prefab;
    }

    /// <summary>The components of the data rows now shown, in list order.</summary>
    public List<T> GetChildren<T>()
    {
        List<int> lines = new List<int>(mShownRows.Keys);
        lines.Sort();
        List<T> children = new List<T>();
        foreach (int line in lines)
        {
            if (mLines[line].DataIndex >= 0)
            {
                T child = mShownRows[line].GetComponent<T>();
                if (child != null)
                {
                    children.Add(child);
                }
            }
        }
        return children;
    }

    private int LineOfData(int dataIndex)
    {
        for (int line = 0; line < mLines.Count; line++)
        {
            if (mLines[line].DataIndex == dataIndex)
            {
                return line;
            }
        }
        return 0;
    }

    private float ViewLength()
    {
        RectTransform view = Scroll != null ? Scroll.transform as RectTransform : transform as RectTransform;
        if (view == null)
        {
            return 0f;
        }
        return Horizontal ? view.rect.width : view.rect.height;
    }

    private float ClampOffset(float offset)
    {
        return Mathf.Clamp(offset, 0f, Mathf.Max(0f, mLines.Count * YSpacing - ViewLength()));
    }

    /// <summary>How far the content has scrolled from its start.</summary>
    private float GetOffset()
    {
        RectTransform content = ContentPanel as RectTransform;
        if (content == null)
        {
            return 0f;
        }
        return Horizontal ? -content.anchoredPosition.x : content.anchoredPosition.y;
    }

    private void SetOffset(float offset)
    {
        RectTransform content = ContentPanel as RectTransform;
        if (content != null)
        {
            content.anchoredPosition = Horizontal ? new Vector2(-offset, content.anchoredPosition.y) : new Vector2(content.anchoredPosition.x, offset);
        }
    }

    private Vector3 LinePosition(int line)
    {
        return Horizontal ? new Vector3(line * YSpacing, 0f, 0f) : new Vector3(0f, -line * YSpacing, 0f);
    }

    /// <summary>
    /// Gives the lines in view a row each (reusing rows that left the view) and sets up the rows that
    /// got a new line; all of them when setupAll, each on the row that already shows its line.
    /// </summary>
    private void UpdateRows(bool setupAll)
    {
        int visible = YSpacing > 0f ? Mathf.CeilToInt(ViewLength() / YSpacing) + 1 : mLines.Count;
        int first = YSpacing > 0f ? Mathf.Clamp((int)Math.Floor(GetOffset() / YSpacing), 0, Mathf.Max(0, mLines.Count - visible)) : 0;
        int last = Mathf.Min(mLines.Count, first + visible);

        List<int> leaving = new List<int>();
        foreach (KeyValuePair<int, Transform> shown in mShownRows)
        {
            if (shown.Key < first || shown.Key >= last || setupAll && mCategoryRows.Contains(shown.Value) != mLines[shown.Key].DataIndex < 0)
            {
                leaving.Add(shown.Key);
            }
        }
        foreach (int line in leaving)
        {
            Transform row = mShownRows[line];
            mShownRows.Remove(line);
            row.gameObject.SetActive(false);
            if (mCategoryRows.Contains(row))
            {
                mFreeCategoryRows.Add(row);
            }
            else
            {
                mFreeRows.Add(row);
            }
        }

        for (int line = first; line < last; line++)
        {
            bool shown = mShownRows.ContainsKey(line);
            if (shown && !setupAll)
            {
                continue;
            }

            Line entry = mLines[line];
            Transform row = shown ? mShownRows[line] : TakeRow(entry.DataIndex < 0);
            if (row == null)
            {
                continue;
            }
            row.localPosition = LinePosition(line);
            row.gameObject.SetActive(true);
            mShownRows[line] = row;

            if (entry.DataIndex < 0)
            {
                SetupCategoryRow(row, entry.Category);
            }
            else if (SetupObjectFunction != null)
            {
                SetupObjectFunction(entry.DataIndex, row);
            }
        }
    }

    private Transform TakeRow(bool category)
    {
        List<Transform> free = category ? mFreeCategoryRows : mFreeRows;
        if (free.Count > 0)
        {
            Transform row = free[free.Count - 1];
            free.RemoveAt(free.Count - 1);
            return row;
        }

        GameObject prefab = category ? CategoryPrefab : Prefab;
        if (prefab == null)
        {
            return null;
        }
        GameObject made = Instantiate(prefab, ContentPanel != null ? ContentPanel : transform, false);
        if (category)
        {
            mCategoryRows.Add(made.transform);
        }
        return made.transform;
    }
}
