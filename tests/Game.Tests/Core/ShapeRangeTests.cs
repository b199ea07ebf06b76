/*
 * Checks how shapes made from a grid position and footprint get their centres, and how
 * ShapeRangeTest judges range from the attacker's centre to the target's edge, with a second bound
 * that yields Clipping.
 */
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS;
using Xunit;

namespace Game.Tests.Core
{
    public class ShapeRangeTests
    {
        static FVector2 V(double x, double y)
        {
            return new FVector2((FixedPointNumber)x, (FixedPointNumber)y);
        }

        [Fact]
        public void RangeIsMeasuredFromTheAttackersCentreToTheTargetsEdge()
        {
            // A 2x2 building at cell (10, 10) spans 10..12; a unit with no footprint at (4, 11).
            Shape building = Shape.FromGridPositionAndFootprint(ShapeKind.Rectangle, V(10, 10), V(2, 2));
            Shape unit = Shape.FromGridPositionAndFootprint(ShapeKind.Point, V(4, 11), FVector2.Zero);
            // The centre is the grid position plus half the footprint: (10, 10) + (1, 1).
            Assert.Equal(V(11, 11), building.Center);
            // The nearest edge, x = 10, is 6 from the unit (squared 36); the centre, x = 11, is 7
            // away (squared 49).
            Assert.Equal(FixedPointNumber.Create(36), ShapeDistance.SqrDistanceCenterToEdge(unit, building));
            Assert.Equal(FixedPointNumber.Create(49), ShapeDistance.SqrDistanceCenterToCenter(unit, building));

            // A range of exactly 6 at distance 6 counts as in range, so the bound is inclusive.
            ShapeRangeResultData result = ShapeRangeTest.GetRangeResult(unit, building, FixedPointNumber.Create(6), FixedPointNumber.Zero);
            Assert.Equal(ShapeRangeResult.InRange, result.Result);
            Assert.Equal(FixedPointNumber.Create(6), result.DistanceCenterToEdge);
            Assert.Equal(ShapeRangeResult.OutOfRange, ShapeRangeTest.GetRangeResult(unit, building, FixedPointNumber.Five, FixedPointNumber.Zero).Result);
            // Distance 6 lies below the fourth argument, 7, so the result is Clipping although
            // range 10 covers it.
            Assert.Equal(ShapeRangeResult.Clipping, ShapeRangeTest.GetRangeResult(unit, building, FixedPointNumber.Ten, FixedPointNumber.Create(7)).Result);
            // Aiming at the centre (as ranged attackers do at buildings) adds the half width.
            Assert.Equal(ShapeRangeResult.OutOfRange, ShapeRangeTest.GetRangeResult(unit, new Point(building.Center), FixedPointNumber.Create(6), FixedPointNumber.Zero).Result);
        }

        [Fact]
        public void ShapesFollowTheirOwnersAndActionShapesStayCentred()
        {
            // A 4x4 action footprint around a 2x2 footprint: displaced by (2, 2), same centre.
            Shape obstruction = Shape.FromGridPositionAndFootprint(ShapeKind.Circle, V(3, 3), V(2, 2));
            Shape action = Shape.FromGridPositionAndFootprint(ShapeKind.Circle, V(3, 3), V(4, 4), V(2, 2));
            Assert.Equal(obstruction.Center, action.Center);

            // The clone moves alone; the original keeps its centre at (4, 4).
            Shape moved = action.Clone();
            moved.UpdatePosition(V(13, 3));
            // (13, 3) + (1, 1) = (14, 4); the centres are then 10 apart, and less the moved
            // circle's radius of 2 that leaves 8, squared 64.
            Assert.Equal(V(14, 4), moved.Center);
            Assert.Equal(V(4, 4), action.Center);
            // A circle's edge is its radius (half the footprint) from the centre.
            Assert.Equal(FixedPointNumber.Create(64), ShapeDistance.SqrDistanceCenterToEdge(obstruction, moved));
            Assert.Equal(ShapeRangeResult.Unknown, ShapeRangeTest.GetRangeResult(null, moved, FixedPointNumber.One, FixedPointNumber.Zero).Result);
        }
    }
}
