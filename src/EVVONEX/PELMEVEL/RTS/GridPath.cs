using System;
using System.Collections.Generic;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// A path over the map grid: the cells to walk through in order (start excluded), when it was
    /// made, and whether it reaches a place from which its target can be attacked.
    /// </summary>
    public sealed class GridPath
    {
        /// <summary>
        /// One cell of a path: its grid index and coordinates.
        /// </summary>
        public struct Waypoint
        {
            public int Index;
            public Vec2i16 Position;

            public Waypoint(int index, Vec2i16 position)
            {
                Index = index;
                Position = position;
            }
        }

        private readonly List<Waypoint> mWaypoints = new List<Waypoint>();

        public GridPath(RTSGridPather pather)
        {
            Pather = pather;
            CreationGameTime = pather != null && pather.Grid != null ? pather.Grid.Simulation.CurrentGameTime : TimeSpan.Zero;
            Footprint = pather != null ? pather.Footprint : new Vec2i16(1, 1);
        }

        public RTSGridPather Pather { get; private set; }

        public TimeSpan CreationGameTime { get; private set; }

        /// <summary>
        /// The footprint of the unit the path was made for.
        /// </summary>
        public Vec2i16 Footprint { get; private set; }

        public List<Waypoint> RawPathWaypoints
        {
            get { return mWaypoints; }
        }

        public int Count
        {
            get { return mWaypoints.Count; }
        }

        /// <summary>
        /// True when the path ends where its target can be attacked (not a wander or a partial
        /// path that stops at an obstruction).
        /// </summary>
        public bool ReachesTarget { get; set; }

        /// <summary>
        /// The obstruction (wall or building) the path runs into, or -1: the unit must break it.
        /// </summary>
        public int BlockingObstructionId = -1;

        /// <summary>
        /// A path to a target that other units of the squad may walk too.
        /// </summary>
        public bool CanShareThisPath
        {
            get { return ReachesTarget && mWaypoints.Count > 0 && BlockingObstructionId == -1; }
        }

        /// <summary>
        /// Whether a unit of this footprint may follow the path (it was made for one no larger).
        /// </summary>
        public bool ShouldTryToShare(Vec2i16 footprint)
        {
            return CanShareThisPath && footprint.x <= Footprint.x && footprint.y <= Footprint.y;
        }

        public void AddWaypoint(int index, Vec2i16 position)
        {
            mWaypoints.Add(new Waypoint(index, position));
        }

        /// <summary>
        /// The last cell of the path, or NegativeOne for an empty path.
        /// </summary>
        public Vec2i16 EndPosition
        {
            get { return mWaypoints.Count > 0 ? mWaypoints[mWaypoints.Count - 1].Position : Vec2i16.NegativeOne; }
        }

        public void Clear()
        {
            mWaypoints.Clear();
        }
    }
}
