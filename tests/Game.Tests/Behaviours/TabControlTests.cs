/*
 * Checks TabControl, which keeps three parallel lists (unselected headers, selected headers and
 * panels) where index i is one tab. The lists are filled while the root is inactive, and
 * activating it makes the control open tab 0. A click on an unselected header switches to that
 * tab, updates CurrentTabIndex, calls OnTabSelected and swaps which header of each pair is
 * visible.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Behaviours
{
    [Collection("EngineLoop")]
    public class TabControlTests : IDisposable
    {
        public TabControlTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        static Button NewButton(Transform parent, string name)
        {
            GameObject go = new GameObject(name);
            // Headers are parented under the root so that they activate together with it.
            go.transform.SetParent(parent);
            return go.AddComponent<Button>();
        }

        [Fact]
        public void ClickingATabHeaderOpensThatTabAndSwapsTheHeaders()
        {
            GameObject root = new GameObject("Tabs");
            // The root stays inactive until all three lists are complete, so the control never
            // sees them half built.
            root.SetActive(false);
            TabControl tabs = root.AddComponent<TabControl>();
            tabs.UnselectedTabHeaders = new List<Button>();
            tabs.SelectedTabHeaders = new List<Button>();
            tabs.TabPanels = new List<RectTransform>();
            for (int i = 0; i < 3; i++)
            {
                tabs.UnselectedTabHeaders.Add(NewButton(root.transform, "Tab" + i));
                tabs.SelectedTabHeaders.Add(NewButton(root.transform, "TabOn" + i));
                GameObject panel = new GameObject("Panel" + i);
                panel.transform.SetParent(root.transform);
                tabs.TabPanels.Add((RectTransform)panel.transform);
            }
            int reported = -1;
            // The callback stores the index it receives, so the test can check it was called with
            // the new tab.
            tabs.OnTabSelected = i => reported = i;
            root.SetActive(true);
            EngineLoop.Step(0.02f);

            // Opening tab 0 at start shows its panel and its selected header, and hides its
            // unselected header.
            Assert.Equal(new[] { true, false, false }, tabs.TabPanels.ConvertAll(p => p.gameObject.activeSelf).ToArray());
            Assert.False(tabs.UnselectedTabHeaders[0].gameObject.activeSelf);
            Assert.True(tabs.SelectedTabHeaders[0].gameObject.activeSelf);

            // This simulates a click on tab 2's unselected header.
            tabs.UnselectedTabHeaders[2].OnPointerClick(new PointerEventData(EventSystem.current));

            Assert.Equal(2, tabs.CurrentTabIndex);
            Assert.Equal(2, reported);
            Assert.Equal(new[] { false, false, true }, tabs.TabPanels.ConvertAll(p => p.gameObject.activeSelf).ToArray());
            // Only the current tab hides its unselected header and shows its selected one.
            Assert.Equal(new[] { true, true, false }, tabs.UnselectedTabHeaders.ConvertAll(b => b.gameObject.activeSelf).ToArray());
            Assert.Equal(new[] { false, false, true }, tabs.SelectedTabHeaders.ConvertAll(b => b.gameObject.activeSelf).ToArray());
        }
    }
}
