/*
 * Holds per-renderer lightmap indices and scale-offsets plus its own lightmaps, and hands itself
 * to BFLightmapManager on Awake and OnDestroy.
 */
using UnityEngine;

public class BFLightmapData : MonoBehaviour {
	//an object can get multiple lightmaps
	[System.Serializable]
	public struct RendererInfo {
		public Renderer renderer;
		public int lightmapIndex;
		public Vector4 offsetScale;
	}

	public RendererInfo[] rendererInfo;
	public Texture2D[] lightmaps;

	int lightmapIndexOffset;

	void Awake() {
		BFLightmapManager.LoadLightmapData(this);
	}

	void OnDestroy() {
		BFLightmapManager.UnloadLightmapData(this);
	}
}
