using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A grid cell given both ways: its coordinates and its index in the map's cell arrays.
    /// </summary>
    public struct GridCellPosition
    {
        public readonly Vec2i16 Coords;
        public readonly int Index;

        public GridCellPosition(Vec2i16 coords, int index)
        {
            Coords = coords;
            Index = index;
        }
    }
}
