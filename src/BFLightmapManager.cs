/*
 * Merges lightmaps from each loaded BFLightmapData into one shared scene lightmap list, reusing a
 * slot when the same texture is already present or a freed slot exists. Each data component's
 * local lightmap indices are mapped to scene indices, and its renderers are pointed at those.
 * Unloading frees slots that no other data still maps to and trims empty slots from the end. All
 * work is skipped until a manager instance has run Awake, so data that awakens earlier is not
 * loaded.
 */
using System.Collections.Generic;
using UnityEngine;

public class BFLightmapManager : MonoBehaviour {
	static BFLightmapManager instance;
	static List<LightmapData> sceneLightmaps = new List<LightmapData>(10);
	static Dictionary<BFLightmapData, int[]> lightmapDataMappings = new Dictionary<BFLightmapData, int[]>(10);

	public static void LoadLightmapData(BFLightmapData data) {
		if( instance == null ) {
			return;
		}
		
		//for each lightmap in data...
		//...if it is not loaded already, add it to scene lightmaps and record the mapping from data index to scene index
		//...if it is already in the list, record the scene index it maps to

		int[] myIndices = new int[data.lightmaps.Length];
		// Loading the same data twice throws, because Dictionary.Add rejects duplicate keys.
		lightmapDataMappings.Add(data, myIndices);

		for( int i = 0; i < myIndices.Length; i++ ) {
			Texture2D localLightmap = data.lightmaps[i];
			myIndices[i] = GetLightmapIndex(localLightmap);

			// Example: scene list [A, null] and data lightmaps [A, B] map to [0, 1], with B placed
			// in the freed slot 1.
			if( myIndices[i] == -1 ) {
				int openSlot = GetOpenLightmapSlot();
				if( openSlot > -1 ) {
					sceneLightmaps[openSlot].lightmapColor = localLightmap;
					myIndices[i] = openSlot;
				}
				else {
					myIndices[i] = sceneLightmaps.Count;
					LightmapData lmd = new LightmapData();
					lmd.lightmapColor = localLightmap;
					sceneLightmaps.Add(lmd);
				}
			}
		}

		// The whole list is reassigned after each change so Unity sees the current slots.
		LightmapSettings.lightmaps = sceneLightmaps.ToArray();

		ApplyMappings(data, myIndices); 
	}

	public static void UnloadLightmapData(BFLightmapData data) {
		if( instance == null ) {
			return;
		}
		
		int[] myIndices = null;
		if( !lightmapDataMappings.TryGetValue(data, out myIndices) ) {
			return;
		}

		// Removed first so GetIsInUse counts only other data that still maps to a slot.
		lightmapDataMappings.Remove(data);

		for( int index = 0; index < myIndices.Length; index++ ) {
			if( sceneLightmaps.Count > myIndices[index] )
				if( !GetIsInUse(myIndices[index]) ) {
					sceneLightmaps[myIndices[index]].lightmapColor = null;
				}
		}

		// Example: slots [A, null, null] trim to [A]; a null in the middle stays so later indices
		// keep their meaning.
		int lastValidIndex = sceneLightmaps.Count;
		while( lastValidIndex > 0 && sceneLightmaps[lastValidIndex - 1].lightmapColor == null ) {
			--lastValidIndex;
		}
		if( lastValidIndex < sceneLightmaps.Count ) {
			sceneLightmaps.RemoveRange(lastValidIndex, sceneLightmaps.Count - lastValidIndex);
		}

		LightmapSettings.lightmaps = sceneLightmaps.ToArray();
	}

	public static void ClearLightmapData() {
		if( instance == null ) {
			return;
		}
		
		LightmapSettings.lightmaps = new LightmapData[0];
		sceneLightmaps.Clear();
		lightmapDataMappings.Clear();
	}

	static void ApplyMappings(BFLightmapData data, int[] mappings) {
		for( int index = 0; index < data.rendererInfo.Length; index++ ) {
			if( data.rendererInfo[index].renderer == null ) {
				Debug.LogWarning(string.Format("BFLightmapManager: BFLightmap data index {0} was null!", index));
				continue;
			}

			BFLightmapData.RendererInfo info = data.rendererInfo[index];
			info.renderer.lightmapScaleOffset = info.offsetScale;
			// An index outside this data's lightmaps array turns lightmapping off for that
			// renderer.
			if( info.lightmapIndex > -1 && info.lightmapIndex < mappings.Length ) {
				info.renderer.lightmapIndex = mappings[info.lightmapIndex];
			}
			else {
				info.renderer.lightmapIndex = -1;
			}
		}
	}
	static int GetLightmapIndex(Texture2D lightmap) {
		for( int index = 0; index < sceneLightmaps.Count; index++ ) {
			if( sceneLightmaps[index].lightmapColor == lightmap )
				return index;
		}

		return -1;
	}
	static bool GetIsInUse(int sceneLightmapIndex) {
		foreach( KeyValuePair<BFLightmapData, int[]> kvp in lightmapDataMappings ) {
			int[] nextMap = kvp.Value;
			for( int i = 0; i < nextMap.Length; i++ ) {
				if( nextMap[i] == sceneLightmapIndex )
					return true;
			}
		}
		
		return false;
	}
	static int GetOpenLightmapSlot() {
		for( int i = 0; i < sceneLightmaps.Count; i++ ) {
			if( sceneLightmaps[i].lightmapColor == null )
				return i;
		}

		return -1;
	}

	void Awake() {
		if( instance != null ) {
			Destroy(gameObject);
			return;
		}

		instance = this;

		LightmapSettings.lightmapsMode = LightmapsMode.NonDirectional;
	}

	void OnDestroy() {
		if( instance == this ) {
			ClearLightmapData();
		}
	}
}
