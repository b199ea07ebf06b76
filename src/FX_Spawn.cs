/*
 * Places the prefab that ELSANIA_Prefab.GetFXPrefab returns for AnimController and fxPrefabKey at
 * each entry of Positions, reusing a clone already parented there. OnEnable and Update both retry
 * until one pass completes, so a prefab that cannot be resolved yet is tried again each frame.
 */
using UnityEngine;

public class FX_Spawn : MonoBehaviour
{
    public Animator AnimController;
    public GameObject[] Positions;
    [Tooltip("Name of FX field to use for the spawned prefab")] public string fxPrefabKey;
    [Tooltip("Transform it to child of bone/null")] public bool Parent;
    [Tooltip("Retain original XYZ rotation of prefab")] public bool IgnoreRotation;
    [Tooltip("Ignore Y axis position of bone")] public bool ConstrainToFloor;
    GameObject spawnedFX;
    bool spawned;

    void Awake() { spawned = false; }
    private void OnEnable() { if (!spawned) { SpawnFx(); } }
    private void Update() { if (!spawned) { SpawnFx(); } }

    private void SpawnFx ()
    {
        if (AnimController.gameObject == null) { return; }

        var FXPrefab = ELSANIA_Prefab.GetFXPrefab(AnimController, fxPrefabKey);

        if (FXPrefab == null) { return; }

        foreach (var position in Positions)
        {
            // A null entry is skipped so the remaining positions are still handled.
            if (position == null) { continue; }

            // Unity names instantiated copies with a (Clone) suffix, so this finds a copy left
            // under the position by an earlier spawn and reactivates it instead of spawning a
            // duplicate.
            Transform spawnedChild = position.transform.Find(FXPrefab.name + "(Clone)");

            if(spawnedChild != null)
            {
                spawnedFX = spawnedChild.gameObject;
                spawnedFX.SetActive(true);
            }
            else
            {
                spawnedFX = ELSANIA_Prefab.Spawn(FXPrefab, position, Parent, IgnoreRotation, ConstrainToFloor, true);
            }

            // Scale is reset to 1 on both reused and new instances.
            spawnedFX.transform.localScale = new Vector3(1, 1, 1);
        }

        spawned = true;
    }

}
