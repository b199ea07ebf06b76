using System.Collections;
using System.Collections.Generic;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// The objects standing on one grid cell, in the order they were added; index 0 is the one
    /// on the ground.
    /// </summary>
    public sealed class MapGridCell : IEnumerable<RTSSimObject>
    {
        private readonly List<RTSSimObject> mObjects = new List<RTSSimObject>(1);

        public MapGridCell(GridCellPosition position)
        {
            CellPosition = position;
        }

        public GridCellPosition CellPosition { get; private set; }

        public EVVONEX.Core.Math.Vec2i16 GridPosition
        {
            get { return CellPosition.Coords; }
        }

        public int CellIndex
        {
            get { return CellPosition.Index; }
        }

        public int Count
        {
            get { return mObjects.Count; }
        }

        /// <summary>
        /// The object at the given layer, or null past the last one.
        /// </summary>
        public RTSSimObject this[int layer]
        {
            get { return layer < mObjects.Count ? mObjects[layer] : null; }
        }

        public IEnumerator<RTSSimObject> GetEnumerator()
        {
            return mObjects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal void Add(RTSSimObject obj)
        {
            if (!mObjects.Contains(obj))
            {
                mObjects.Add(obj);
            }
        }

        internal void Remove(RTSSimObject obj)
        {
            mObjects.Remove(obj);
        }
    }
}
