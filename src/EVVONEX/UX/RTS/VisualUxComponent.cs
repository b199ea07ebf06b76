using System.Collections.Generic;
using UnityEngine;

namespace EVVONEX.UX.RTS
{
    /// <summary>
    /// The loaded side of a ProtoUxComponent: its prefabs by key, for the FX state machines.
    /// </summary>
    public sealed class VisualUxComponent
    {
        public readonly Dictionary<string, GameObject> KeyToPrefab = new Dictionary<string, GameObject>();
    }
}
