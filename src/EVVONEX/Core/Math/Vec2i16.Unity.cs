using UnityEngine;

namespace EVVONEX.Core.Math
{
    /// <summary>
    /// Conversion to the engine vector, for display only.
    /// </summary>
    public partial struct Vec2i16
    {
        public Vector2 ToVector2()
        {
            return new Vector2(x, y);
        }
    }
}
