using System.Collections.Generic;
using UnityEngine;

/// <summary>Switches light sets and render settings based on the current LightSet string.</summary>
public class BFLightingManager : MonoBehaviour {
	private static BFLightingManager _instance = null;
	private string _currentLightSet;
	private string _defaultLightSet; 

	private Dictionary<string, GameObject> _lightSets = new Dictionary<string, GameObject>();
	private Dictionary<string, BFRenderSettings> _renderSettings = new Dictionary<string, BFRenderSettings>();
	
	public static string CurrentLightSet {
		get
		{
			return _instance == null ? null : _instance._currentLightSet;
		}
		set
		{
			if ( _instance != null )
			{
				_instance._currentLightSet = value;
			}
		}
	}
	
	public static string DefaultLightSet {
		get
		{
			return _instance == null ? null : _instance._defaultLightSet;
		}
		set
		{
			if ( _instance != null )
			{
				_instance._defaultLightSet = value;
			}
		}
	}

	public static BFRenderSettings GetRenderSettings(string name) {
		// Returns null when there is no manager, the name is empty, or no child has that name.
		return _instance == null || string.IsNullOrEmpty(name) || !_instance._renderSettings.ContainsKey(name) ? null : _instance._renderSettings[name];
	}

	void OnEnable() {
		// Only the first enabled manager is kept; later ones destroy themselves.
		if (_instance != null && _instance!=this)  {
			Destroy(gameObject);
			Debug.LogWarning("Destroying extra lighting manager. This probably means there is a Lighting prefab reference in a dungeon room prefab");
			return;
		}
		
		_instance = this;
	}

	void OnDisable() {
		if ( _instance == this )
		{
			_instance = null;
		}
	}

	void Start() {
		GameObject _folder = gameObject;

		if (_folder != null) {
			for (int i = 0, c = _folder.transform.childCount; i < c; i++) {
				GameObject _lightSet = _folder.transform.GetChild(i).gameObject;
				_lightSet.SetActive(false);
				// Dictionary.Add throws on a duplicate name, so child names must be unique.
				_lightSets.Add(_lightSet.name, _lightSet);
				_renderSettings.Add(_lightSet.name, _lightSet.GetComponent<BFRenderSettings>());
			}
		}
		
		Refresh();
	}
	
	/// <summary>
	/// Runs every frame to undo any other code or prefab that re-enables a light set.
	/// </summary>
	void LateUpdate() {
		//this is a hack to support automatic synchronization of lighting between dev and prod
		//after baking a main.unity with pointers to prefabs with lightmap data on them, the game object will 
		//reset to the prefab's active state, but if you don't touch the component / check it in and it syncs
		//back into unity, the prefab will still have an active light set, but the light set will be enabled in the gameobject...
		//so scenes with prefabs synced back in after a first bake will have this problem, as will anyone who refrains from checking things into the main scene
		Refresh();
	}

	void Refresh() {
		GameObject enabledLightingObject = null;

		foreach (KeyValuePair<string, GameObject> entry in _lightSets) {
			// When CurrentLightSet is null the default is used; if neither matches a child, all
			// sets stay off.
			if (entry.Key == (CurrentLightSet ?? DefaultLightSet))
				enabledLightingObject = entry.Value;
			else if (entry.Value.activeSelf) {
				entry.Value.SetActive(false);
			}
		}

		if (enabledLightingObject != null && !enabledLightingObject.activeSelf) {
			enabledLightingObject.SetActive(true);
		}
	}
}
