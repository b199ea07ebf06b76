/*
 * Checks that FX_UI_Spawn puts its effect under the named button's anchor in the FX counterpart of
 * the given canvas (here FXShop for Shop). A later Spawn with an unknown button name is expected
 * to reuse the last button found.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests.Behaviours
{
    [Collection("EngineLoop")]
    public class FxSpawnTests : IDisposable
    {
        public FxSpawnTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        static GameObject Child(GameObject parent, string name, Vector3 localPosition)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            return go;
        }

        [Fact]
        public void UiSpawnPutsTheEffectOnTheButtonAnchorOfTheFxCanvasAndKeepsTheLastButton()
        {
            GameObject root = new GameObject("UI");
            GameObject canvas = Child(root, "Shop", Vector3.zero);
            // The Shop canvas has its own Buy/left, but the test looks for the effect only under
            // the FXShop copy.
            Child(Child(canvas, "Buy", Vector3.zero), "left", Vector3.zero);
            GameObject fxButton = Child(Child(root, "FXShop", new Vector3(10f, 0f, 0f)), "Buy", new Vector3(0f, 5f, 0f));
            GameObject left = Child(fxButton, "left", new Vector3(-2f, 0f, 0f));
            Child(fxButton, "center", Vector3.zero);
            GameObject prefab = new GameObject("Sparkle");

            FX_UI_Spawn spawner = root.AddComponent<FX_UI_Spawn>();
            spawner.fxPrefab = prefab;
            spawner.canvas = canvas;
            spawner.button = "Buy";
            spawner.attachAnchor = FX_UI_Spawn.AttachAnchor.left;
            spawner.Spawn();

            Assert.Equal(1, left.transform.childCount);
            Transform fx = left.transform.GetChild(0);
            // FXShop (10,0,0) + Buy (0,5,0) + left (-2,0,0) gives (8,5,0), and the effect sits at
            // zero local offset on that anchor.
            Assert.Equal(new Vector3(8f, 5f, 0f), fx.position);
            Assert.Equal(Vector3.zero, fx.localPosition);

            spawner.button = "Missing";
            spawner.Spawn();
            // No button named Missing exists, yet a second effect lands on the same left anchor.
            Assert.Equal(2, left.transform.childCount);
        }
    }
}
