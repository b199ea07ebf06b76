using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the world objects shown for the town's ambient spawns (harvestables on the road
/// patches), each under the handle the sim's AmbientManager knows it by.
/// </summary>
public class RoadPatchManagerUX : MonoBehaviour
{
    /// <summary>
    /// One ambient spawn in the world: its object and the sim handle it stands for.
    /// </summary>
    public class AmbientSpawn
    {
        public GameObject GO;
        public int Handle;
    }

    private readonly Dictionary<int, AmbientSpawn> mSpawns = new Dictionary<int, AmbientSpawn>();

    /// <summary>
    /// Registers the object shown for a spawn handle, replacing (and destroying) an older one.
    /// </summary>
    public AmbientSpawn AddAmbientSpawn(int handle, GameObject go)
    {
        RemoveAmbientSpawn(handle);
        var spawn = new AmbientSpawn { GO = go, Handle = handle };
        mSpawns[handle] = spawn;
        return spawn;
    }

    /// <summary>
    /// The spawn with this handle, or null.
    /// </summary>
    public AmbientSpawn GetAmbientSpawnFromHandle(int handle)
    {
        AmbientSpawn spawn;
        return mSpawns.TryGetValue(handle, out spawn) ? spawn : null;
    }

    /// <summary>
    /// Forgets the spawn and destroys its object; nothing happens for an unknown handle.
    /// </summary>
    public void RemoveAmbientSpawn(int handle)
    {
        AmbientSpawn spawn;
        if (!mSpawns.TryGetValue(handle, out spawn))
        {
            return;
        }

        mSpawns.Remove(handle);
        if (spawn.GO != null)
        {
            Destroy(spawn.GO);
        }
    }

    /// <summary>
    /// Removes every spawn and its object.
    /// </summary>
    public void Clear()
    {
        foreach (var spawn in mSpawns.Values)
        {
            if (spawn.GO != null)
            {
                Destroy(spawn.GO);
            }
        }
        mSpawns.Clear();
    }
}
