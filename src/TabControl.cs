/*
 * Switches between tab panels by index: the panel and selected header at that index are shown, and
 * the unselected headers are shown at every other index. Awake wires each unselected header button
 * to select its own tab and then raise OnTabSelected. Start opens mCurrentTabIndex, which is
 * initially zero.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using UnityEngine.EventSystems;

[AddComponentMenu("UI/Effects/TabControl")]
public class TabControl : UIBehaviour
{
    [SerializeField] public List<Button> UnselectedTabHeaders;
    [SerializeField] public List<Button> SelectedTabHeaders;
    [SerializeField] public List<RectTransform> TabPanels;

    protected int mCurrentTabIndex = 0;

    public int CurrentTabIndex
    {
        get { return mCurrentTabIndex; }
    }

    [HideInInspector] public Action<int> OnTabSelected;

    protected override void Awake()
    {
        base.Awake();

        for (var i = 0; i < UnselectedTabHeaders.Count; i++)
        {
            // Copies the loop index so each listener captures its own tab number instead of the
            // shared counter.
            var currentTabIndex = i;
            if (UnselectedTabHeaders[i] != null)
            {
                UnselectedTabHeaders[i].onClick.AddListener(() =>
                {
                    SelectTab(currentTabIndex);

                    if (OnTabSelected != null)
                    {
                        OnTabSelected(currentTabIndex);
                    }
                });
            }
        }
    }

    protected override void Start()
    {
        base.Start();

        // Open the initially selected tab
        SelectTab(mCurrentTabIndex);
    }

    /// <summary>
    /// An index out of range hides every panel and selected header and shows all unselected
    /// headers. Null entries are skipped, so positions must line up across the three lists;
    /// OnTabSelected is raised only by clicks, not by direct calls.
    /// </summary>
    public void SelectTab(int tabIndex) 
    {
        mCurrentTabIndex = tabIndex;

        for (var i = 0; i < TabPanels.Count; i++) 
        {
            if (TabPanels[i] != null)
            {
                TabPanels[i].gameObject.SetActive(i == mCurrentTabIndex);
            }
        }

        for (var i = 0; i < UnselectedTabHeaders.Count; i++)
        {
            if (UnselectedTabHeaders[i] != null)
            {
                UnselectedTabHeaders[i].gameObject.SetActive(i != mCurrentTabIndex);
            }
        }
        for (var i = 0; i < SelectedTabHeaders.Count; i++)
        {
            if (SelectedTabHeaders[i] != null)
            {
                SelectedTabHeaders[i].gameObject.SetActive(i == mCurrentTabIndex);
            }
        }
    }
}
