/*
 * Checks that NotificationPip.Subscribe binds the pip to a BFBindable<int>. Each Value change
 * rewrites the count text, and a value of 0 deactivates the pip's object. Subscribing to another
 * bindable drops the first binding.
 */
using System;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests.UI
{
    /// <summary>
    /// A notification pip bound to a count, as the social dialog binds its mail and friends pips.
    /// </summary>
    [Collection("EngineLoop")]
    public class NotificationPipTests : IDisposable
    {
        public NotificationPipTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        [Fact]
        public void APip_FollowsItsBoundCount_HidingAtZero_AndDropsTheOldBindingWhenRebound()
        {
            NotificationPip pip = new GameObject("Pip").AddComponent<NotificationPip>();
            pip.Text = new GameObject("Count").AddComponent<TextMeshProUGUI>();
            BFBindable<int> unread = new BFBindable<int>();
            unread.Value = 2;

            pip.Subscribe<int>(unread);
            // Subscribing pushes the current value at once, before any change is made.
            Assert.Equal("2", pip.Text.text);
            Assert.True(pip.gameObject.activeSelf);

            unread.Value = 5;
            Assert.Equal("5", pip.Text.text);

            unread.Value = 0;
            Assert.False(pip.gameObject.activeSelf);

            BFBindable<int> pending = new BFBindable<int>();
            pending.Value = 1;
            pip.Subscribe<int>(pending);
            unread.Value = 7;
            // The later write of 7 to unread leaves pending's 1 showing, so the old binding no
            // longer reaches the pip.
            Assert.Equal("1", pip.Text.text);
            Assert.True(pip.gameObject.activeSelf);
        }
    }
}
