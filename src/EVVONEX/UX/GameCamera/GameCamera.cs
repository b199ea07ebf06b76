/*
 * An empty internal class with no members or behaviour.
 */
using UnityEngine;

namespace EVVONEX.UX.GameCamera
{
    internal class GameCamera
    {
    }
}
