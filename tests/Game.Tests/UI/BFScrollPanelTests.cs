using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.UI
{
    /// <summary>
    /// BFScrollPanel as the list dialogs use it: a setup function per row, a list longer than the view.
    /// </summary>
    [Collection("EngineLoop")]
    public class BFScrollPanelTests : IDisposable
    {
        public BFScrollPanelTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        [Fact]
        public void ALongList_GetsOnlyTheRowsInView_AndReusesThemWhileScrolling()
        {
            GameObject view = new GameObject("View");
            ((RectTransform)view.transform).sizeDelta = new Vector2(200f, 300f);
            ScrollRect scroll = view.AddComponent<ScrollRect>();
            GameObject content = new GameObject("Content");
            content.transform.SetParent(view.transform, false);
            scroll.content = (RectTransform)content.transform;

            BFScrollPanel panel = new GameObject("Panel").AddComponent<BFScrollPanel>();
            panel.Scroll = scroll;
            panel.ContentPanel = content.transform;
            panel.Prefab = new GameObject("Row");
            panel.YSpacing = 100f;

            List<string> data = Enumerable.Range(0, 20).Select(i => "quest " + i).ToList();
            Dictionary<Transform, int> rowIndex = new Dictionary<Transform, int>();
            panel.SetupObjectFunction = (i, row) => rowIndex[row] = i;
            panel.SetupObjects(data);

            // 300 units of view at 100 a row: three rows and one coming in.
            Assert.Equal(4, content.transform.childCount);
            Assert.Equal(new[] { 0, 1, 2, 3 }, rowIndex.Values.OrderBy(i => i));
            foreach (KeyValuePair<Transform, int> row in rowIndex)
            {
                Assert.Equal(-100f * row.Value, row.Key.localPosition.y);
            }
            Assert.Equal(2000f, scroll.content.rect.height);

            // The scroll rect moves the content 1050 units down the list.
            HashSet<Transform> rows = new HashSet<Transform>(rowIndex.Keys);
            scroll.content.anchoredPosition = new Vector2(0f, 1050f);
            scroll.normalizedPosition = new Vector2(0f, 0.5f);

            Assert.Equal(4, content.transform.childCount);
            Assert.True(rows.SetEquals(rowIndex.Keys));
            Assert.Equal(new[] { 10, 11, 12, 13 }, rowIndex.Values.OrderBy(i => i));
            foreach (KeyValuePair<Transform, int> row in rowIndex)
            {
                Assert.Equal(-100f * row.Value, row.Key.localPosition.y);
            }

            // The last entry can't be the first line: the list stops where its end fills the view.
            panel.ScrollToIndex(19);
            Assert.Equal(1700f, scroll.content.anchoredPosition.y);
            Assert.Equal(new[] { 16, 17, 18, 19 }, rowIndex.Values.OrderBy(i => i));
            Assert.Equal(4, content.transform.childCount);
        }
    }
}
