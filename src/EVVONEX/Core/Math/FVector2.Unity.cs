using UnityEngine;

namespace EVVONEX.Core.Math
{
    /// <summary>
    /// Conversions of sim vectors to engine vectors, for display only.
    /// </summary>
    public partial struct FVector2
    {
        public Vector2 ToVector2()
        {
            return new Vector2(x.ToFloat(), y.ToFloat());
        }

        /// <summary>(x, y, 0).</summary>
        public Vector3 ToVector3()
        {
            return new Vector3(x.ToFloat(), y.ToFloat(), 0f);
        }

        /// <summary>The sim plane laid on the ground: (x, 0, y).</summary>
        public Vector3 ToVector3_XZ()
        {
            return new Vector3(x.ToFloat(), 0f, y.ToFloat());
        }
    }
}
