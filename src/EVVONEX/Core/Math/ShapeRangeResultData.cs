using EVVONEX.PELMEVEL.RTS;

namespace EVVONEX.Core.Math
{
    /// <summary>
    /// The outcome of a range test and the distance it measured.
    /// </summary>
    public struct ShapeRangeResultData
    {
        public ShapeRangeResultData(ShapeRangeResult result, FixedPointNumber distanceCenterToEdge)
        {
            Result = result;
            DistanceCenterToEdge = distanceCenterToEdge;
        }

        public ShapeRangeResult Result { get; private set; }
        public FixedPointNumber DistanceCenterToEdge { get; private set; }
    }
}
