/*
 * Checks that MiniInfoObj.Setup chooses the icon by stat type and writes the amount as text on the
 * shared EngineLoop.
 */
using System;
using EVVONEX.Core.Math;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Behaviours
{
    [Collection("EngineLoop")]
    public class MiniInfoObjTests : IDisposable
    {
        public MiniInfoObjTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        [Fact]
        public void ShowsTheWholeAmountWithTheBattleIconForDamageAndTheHeartOtherwise()
        {
            MiniInfoObj info = new GameObject("Info").AddComponent<MiniInfoObj>();
            info.StatText = new GameObject("Text").AddComponent<TextMeshProUGUI>();
            info.StatImage = new GameObject("Icon").AddComponent<Image>();
            info.HeartIcon = new Sprite();
            info.BattleIcon = new Sprite();

            // A value of 12.7 is shown as "12": the fraction is dropped, not rounded up.
            info.Setup(MiniInfoObj.Types.Damage, FixedPointNumber.Create(12.7f));
            Assert.Same(info.BattleIcon, info.StatImage.sprite);
            Assert.Equal("12", info.StatText.text);

            // Every type other than Damage gets the heart icon. A plain int amount works too.
            info.Setup(MiniInfoObj.Types.Healing, 3);
            Assert.Same(info.HeartIcon, info.StatImage.sprite);
            Assert.Equal("3", info.StatText.text);
        }
    }
}
