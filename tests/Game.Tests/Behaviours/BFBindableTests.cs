/*
 * Checks that BFBindable<int> calls each subscription on every assignment, repeated values
 * included, and that a listener subscribed twice needs two Unsubscribe calls before it stops
 * hearing.
 */
using System.Collections.Generic;
using Xunit;

namespace Game.Tests.Behaviours
{
    public class BFBindableTests
    {
        [Fact]
        public void EverySetNotifiesEachSubscriptionWithTheNewValue()
        {
            BFBindable<int> gold = new BFBindable<int>();
            List<int> heard = new List<int>();
            System.Action<int> listener = v => heard.Add(v);
            gold.Subscribe(listener);
            gold.Subscribe(listener);

            gold.Value = 5;
            gold.Value = 5;
            gold.Unsubscribe(listener);
            gold.Value = 7;
            gold.Unsubscribe(listener);
            gold.Value = 9;

            // Two sets of 5 reach both subscriptions, giving four 5s. One Unsubscribe leaves one
            // subscription, so 7 is heard once. After the second, 9 is stored but not heard.
            Assert.Equal(new[] { 5, 5, 5, 5, 7 }, heard.ToArray());
            Assert.Equal(9, gold.Value);
        }
    }
}
