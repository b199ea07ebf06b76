using UnityEngine;

namespace EVVONEX.Core.Math
{
    /// <summary>
    /// Conversion to the engine vector, for display only.
    /// </summary>
    public partial struct FVector3
    {
        public Vector3 ToVector3()
        {
            return new Vector3(x.ToFloat(), y.ToFloat(), z.ToFloat());
        }
    }
}
