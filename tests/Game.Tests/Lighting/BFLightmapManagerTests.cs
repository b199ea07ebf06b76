/*
 * Checks how BFLightmapManager fits each BFLightmapData's textures into the scene's lightmap
 * slots. A texture already present shares its slot, renderer indices are remapped to the scene
 * slots, freed slots become null holes that are refilled, and trailing empty slots are trimmed.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests.Lighting
{
    [Collection("EngineLoop")]
    public class BFLightmapManagerTests : IDisposable
    {
        public BFLightmapManagerTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        static BFLightmapData Load(string name, params Texture2D[] lightmaps)
        {
            GameObject go = new GameObject(name);
            // Kept inactive until its fields are filled, so the component is enabled only once its
            // lightmaps and renderers are in place.
            go.SetActive(false);
            BFLightmapData data = go.AddComponent<BFLightmapData>();
            data.lightmaps = lightmaps;
            data.rendererInfo = new BFLightmapData.RendererInfo[lightmaps.Length];
            for (int i = 0; i < lightmaps.Length; i++)
            {
                data.rendererInfo[i].renderer = go.AddComponent<MeshRenderer>();
                data.rendererInfo[i].lightmapIndex = i;
            }
            go.SetActive(true);
            return data;
        }

        static Texture2D[] Slots()
        {
            return Array.ConvertAll(LightmapSettings.lightmaps, l => l.lightmapColor);
        }

        [Fact]
        public void LightmapsShareSceneSlotsAndFreeThemWhenTheLastUserGoes()
        {
            new GameObject("Lightmaps").AddComponent<BFLightmapManager>();
            Assert.Equal(LightmapsMode.NonDirectional, LightmapSettings.lightmapsMode);
            Texture2D t1 = new Texture2D(4, 4), t2 = new Texture2D(4, 4), t3 = new Texture2D(4, 4), t4 = new Texture2D(4, 4);

            BFLightmapData a = Load("A", t1, t2);
            BFLightmapData b = Load("B", t2, t3);
            Assert.Equal(new[] { t1, t2, t3 }, Slots());
            // B's local indices 0 and 1 become slot 1 (the shared t2) and slot 2.
            Assert.Equal(1, b.rendererInfo[0].renderer.lightmapIndex);
            Assert.Equal(2, b.rendererInfo[1].renderer.lightmapIndex);

            UnityEngine.Object.DestroyImmediate(a.gameObject);
            // t2 stays because B still uses it.
            Assert.Equal(new[] { null, t2, t3 }, Slots());

            BFLightmapData c = Load("C", t4);
            // C's t4 takes the first free slot.
            Assert.Equal(new[] { t4, t2, t3 }, Slots());
            Assert.Equal(0, c.rendererInfo[0].renderer.lightmapIndex);

            UnityEngine.Object.DestroyImmediate(b.gameObject);
            // With B gone, slots 1 and 2 are empty and the array shrinks to its last used slot.
            Assert.Equal(new[] { t4 }, Slots());
            UnityEngine.Object.DestroyImmediate(c.gameObject);
            Assert.Empty(LightmapSettings.lightmaps);
        }
    }
}
