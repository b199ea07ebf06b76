/*
 * Precondition that passes when the number of objects found around the acting unit lies within an
 * inclusive count range. It lazily builds one SimObjectQuery per prototype and reuses it on every
 * call with the unit's position, team and a MaxRange radius. Hits go through a static callback
 * that reads this prototype back from the query context to apply MinRange and MinDamage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoAbilityPreconditionUnitCount : ProtoAbilityPrecondition
    {
        public FixedPointNumber MinRange = FixedPointNumber.Zero;

        public FixedPointNumber MaxRange = FixedPointNumber.MaxValue;

        public int MinCount;

        public int MaxCount = Int32.MaxValue;

        public BitVector64 Tags;

        public BitVector32 RelationTypes;

        public FixedPointNumber MinDamage = FixedPointNumber.Zero;

        [UnityAliases.IgnoreMember]
        SimObjectQuery mSimQuery;

        [UnityAliases.IgnoreMember]
        List<int> mTargetIds;

        /// <summary>
        /// MaxRange is written before MinRange, and Load reads in the same order.
        /// </summary>
        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);

            writer.Write7BitEncodedInt32(MinCount);
            writer.Write7BitEncodedInt32(MaxCount);
            writer.Write<FixedPointNumber>(MaxRange);
            writer.Write<FixedPointNumber>(MinRange);
            writer.Write<BitVector32>(RelationTypes);
            writer.Write<BitVector64>(Tags);
            writer.Write<FixedPointNumber>(MinDamage);
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            MinCount = reader.Read7BitEncodedInt32();
            MaxCount = reader.Read7BitEncodedInt32();
            MaxRange = reader.Read<FixedPointNumber>();
            MinRange = reader.Read<FixedPointNumber>();
            RelationTypes = reader.Read<BitVector32>();
            Tags = reader.Read<BitVector64>();
            MinDamage = reader.Read<FixedPointNumber>();
        }

        public override bool PreconditionMet(RTSBattleObject unit, RTSBattleSim sim)
        {
            if (mSimQuery == null)
            {
                mSimQuery = new SimObjectQuery();
                mSimQuery.RelationTypes = RelationTypes;
                mSimQuery.IncludeTags = Tags;
                mSimQuery.Context = this;
                mSimQuery.TestBattleObject = TestObjectForPreconditions;
            }
            if (mTargetIds == null)
                mTargetIds = new List<int>();

            mSimQuery.ChangeTypeToRadius(unit.CenterPoint, MaxRange, true);
            mSimQuery.SelfObject = unit;
            mSimQuery.TeamToRelate = unit.Team;

            // The grid fills mTargetIds, but only the returned count is used; the list is cleared
            // right after.
            var count = sim.Grid.GetObjectsInCells(mSimQuery, mTargetIds);

            mSimQuery.SelfObject = null; // don't keep this alive
            mTargetIds.Clear();

            // Bounds are inclusive: with MinCount 2 and MaxCount 5, three matches pass and six
            // fail.
            return count >= MinCount && count <= MaxCount;
        }

        /// <summary>
        /// Static so it can be set once on the query; Context supplies this prototype's settings.
        /// </summary>
        private static bool TestObjectForPreconditions(SimObjectQuery query, RTSBattleSim sim, RTSBattleObject obj)
        {
            var context = (ProtoAbilityPreconditionUnitCount) query.Context;

            if (context.MinDamage > FixedPointNumber.Zero)
            {
                // For example, MaxHP 100 and Hitpoints 70 give 30 missing, which fails a MinDamage
                // of 40.
                var missingHp = obj.MaxHP - obj.Hitpoints;

                if (missingHp < context.MinDamage)
                    return false;
            }

            if (context.MinRange > FixedPointNumber.Zero)
            {
                var self = query.SelfObject;
                
                var distanceSqr = ShapeDistance.SqrDistanceCenterToCenter(self.ActionObstruction, obj.ActionObstruction);

                // Compares squared distances; objects nearer than MinRange are dropped, so the
                // search covers a ring from MinRange out to MaxRange.
                if (distanceSqr < context.MinRange * context.MinRange)
                    return false;
            }

            return true;
        }
    }
}
