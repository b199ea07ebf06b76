using System.IO;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// Base proto of all entities which have geometry and present on the world map.
    /// </summary>
    public abstract class ProtoPlaceable : ProtoBase
    {
        /// <summary>
        /// Footprint of this sellable on a grid.  Footprint goes from center.
        /// The footprint is an even number of nodes, meaning it's always bigger than the
        /// ActionFootprint.
        /// </summary>
        public Vec2i16 Footprint;

        /// <summary>
        /// Exact footprint of this sellable on a grid.
        /// </summary>
        public Vec2i16 ActionFootprint;


        protected ProtoPlaceable()
        {
        }


        /// <summary>
        /// Can be negative when the action footprint is narrower. Only the x axis is compared.
        /// </summary>
        public int ActionFootprintDifference
        {
            get { return ActionFootprint.x - Footprint.x; }
        }

        public int ActionFootprintGrowth
        {
            get { return CalculateFootprintGrowth( Footprint, ActionFootprint ); }
        }


        public override void Load( BinaryReader reader )
        {
            base.Load( reader );

            Footprint = reader.Read< Vec2i16 >();
            ActionFootprint = reader.Read< Vec2i16 >();

        }

        /// <summary>
        /// Half the x-width growth, applied per side. Example: a footprint of 4 and an expanded one
        /// of 8 gives 2. Integer division truncates odd differences, so 4 and 7 gives 1. The zero
        /// check gives the same result as the division.
        /// </summary>
        public static int CalculateFootprintGrowth( Vec2i16 normalFootprint, Vec2i16 expandedFootprint )
        {
            int diff = expandedFootprint.x - normalFootprint.x;
            return diff == 0 ? 0 : diff / 2;
        }


        /// <summary>
        /// Example with size 4 and maxRange 5: buildingSize is 2, workingLength is 3 and work is 7,
        /// so workFootprint is (7,7). Adding an actionFootprint of (2,2) gives (9,9), and adding
        /// workingLength + 1 = 4 gives (13,13) for workableFootprint.
        /// </summary>
        public static void CalculateWorkableFootprint( int size, Vec2i16 actionFootprint, FixedPointNumber maxRange, out Vec2i16 workFootprint, out Vec2i16 workableFootprint )
        {
            workableFootprint = Vec2i16.Zero;
            workFootprint = Vec2i16.Zero;
            var buildingSize = (FixedPointNumber)size * FixedPointNumber.OneHalf;
            var workingLength = maxRange - buildingSize;
            var work = size + workingLength;
            var workInt = (int)work.AsWholeValue;
            workFootprint = new Vec2i16( workInt, workInt );
            workableFootprint = workFootprint;
            workableFootprint += actionFootprint;
            // Adds workingLength + 1 to both axes, truncated to a whole value and then to short.
            workableFootprint += (short)(int)(workingLength + FixedPointNumber.One).AsWholeValue;
        }
    }
}
