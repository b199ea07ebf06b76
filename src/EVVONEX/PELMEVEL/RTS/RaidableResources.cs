/*
 * Tracks raidable gold and wood. Each amount can grow linearly toward a target over a remaining
 * number of seconds, measured from a snapshot time. Callers set the collector values and the
 * snapshot time, then call UpdateTo with a later time to advance both amounts. UpdateTo moves the
 * snapshot forward, so repeated calls never count the same seconds twice. AddBonus scales the
 * current amounts, and the indexer maps an RTSResource to the matching field. Save and Load keep a
 * versioned binary layout in which version 1 holds only the two amounts.
 */
using System;
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class RaidableResources : IRegisteredSerializable
    {
        private const ushort cVersion = 2;
        private DateTime mSnapshotTime;

        private FixedPointNumber mGold;
        private FixedPointNumber mGoldGrowthTo;
        private FixedPointNumber mGoldGrowthTime;

        private FixedPointNumber mWood;
        private FixedPointNumber mWoodGrowthTo;
        private FixedPointNumber mWoodGrowthTime;

        public RaidableResources()
        {

        }

        /// <summary>
        /// Copies every field, including the growth targets, the remaining growth times and the
        /// snapshot time.
        /// </summary>
        public RaidableResources(RaidableResources copy)
        {
            mSnapshotTime = copy.mSnapshotTime;

            mGold = copy.mGold;
            mGoldGrowthTo = copy.mGoldGrowthTo;
            mGoldGrowthTime = copy.mGoldGrowthTime;

            mWood = copy.mWood;
            mWoodGrowthTo = copy.mWoodGrowthTo;
            mWoodGrowthTime = copy.mWoodGrowthTime;
        }

        public FixedPointNumber Gold
        {
            get
            {
                return mGold;
            }
            set
            {
                mGold = value;
            }
        }

        public FixedPointNumber Wood
        {
            get
            {
                return mWood;
            }
            set
            {
                mWood = value;
            }
        }

        public FixedPointNumber this[RTSResource rsrc]
        {
            get
            {
                switch (rsrc)
                {
                    case RTSResource.gold:
                        return mGold;

                    case RTSResource.wood:
                        return mWood;
                }

                // Resources other than gold and wood read as zero, and the setter ignores them.
                return FixedPointNumber.Zero;
            }
            set
            {
                switch (rsrc)
                {
                    case RTSResource.gold:
                        mGold = value;
                        break;

                    case RTSResource.wood:
                        mWood = value;
                        break;
                }
            }
        }

        public void AddBonus(FixedPointNumber bonus)
        {
            // Only the current amounts are scaled; for example, a bonus of 0.5 turns 100 gold into
            // 150. The growth targets and growth times stay unchanged.
            mGold += mGold*bonus;
            mWood += mWood*bonus;
        }

        public void SetSnapshotTime(DateTime time)
        {
            mSnapshotTime = time;
        }

        public void SetCollectorGold(FixedPointNumber value, FixedPointNumber growthTo, FixedPointNumber growthTime)
        {
            mGold = value;
            mGoldGrowthTo = growthTo;
            mGoldGrowthTime = growthTime;
        }

        public void SetCollectorWood(FixedPointNumber value, FixedPointNumber growthTo, FixedPointNumber growthTime)
        {
            mWood = value;
            mWoodGrowthTo = growthTo;
            mWoodGrowthTime = growthTime;
        }

        //-----------------------------------------------------------------
        public void UpdateTo(DateTime currTime)
        {
            // Each resource moves toward its target by the fraction of its remaining growth time
            // that has elapsed, capped at 1. The remaining time shrinks by that same fraction,
            // which keeps the per-second rate constant across calls. Example: gold 100, target
            // 200, 50 s left and 10 s elapsed give a scale of 0.2, gold 120 and 40 s left. A later
            // call 40 s on gives a scale of 1, gold 200 and 0 s left.
            FixedPointNumber timeElapsedSeconds = (FixedPointNumber)(currTime - mSnapshotTime).TotalSeconds;
            FixedPointNumber growthScale = FixedPointNumber.Min(FixedPointNumber.One, timeElapsedSeconds/mGoldGrowthTime);
            FixedPointNumber diffGold = mGoldGrowthTo - mGold;
            FixedPointNumber deltaGold = diffGold*growthScale;
            FixedPointNumber timeDeltaSeconds = mGoldGrowthTime*growthScale;

            mGold += deltaGold;
            mGoldGrowthTime -= timeDeltaSeconds;

            // The wood pass reuses the same elapsed seconds and the same temporaries as the gold
            // pass.
            growthScale = FixedPointNumber.Min(FixedPointNumber.One, timeElapsedSeconds/mWoodGrowthTime);
            diffGold = mWoodGrowthTo - mWood;
            deltaGold = diffGold*growthScale;
            timeDeltaSeconds = mWoodGrowthTime*growthScale;

            mWood += deltaGold;
            mWoodGrowthTime -= timeDeltaSeconds;

            // Moving the snapshot forward stops the next call from counting the same seconds
            // again.
            mSnapshotTime = currTime;
        }

        public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);

            writer.Write(mGold);
            writer.Write(mGoldGrowthTo);
            writer.Write(mGoldGrowthTime);

            writer.Write(mWood);
            writer.Write(mWoodGrowthTo);
            writer.Write(mWoodGrowthTime);

            writer.Write(mSnapshotTime);
        }

        public void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            ushort version = reader.ReadVersion(cVersion, null);
            // Version 1 stores only the amounts, so the growth targets, growth times and snapshot
            // time keep their current values.
            if (version == 1)
            {
                mGold = reader.Read<FixedPointNumber>();
                mWood = reader.Read<FixedPointNumber>();
            }

            if (version >= 2)
            {
                mGold = reader.Read<FixedPointNumber>();
                mGoldGrowthTo = reader.Read<FixedPointNumber>();
                mGoldGrowthTime = reader.Read<FixedPointNumber>();

                mWood = reader.Read<FixedPointNumber>();
                mWoodGrowthTo = reader.Read<FixedPointNumber>();
                mWoodGrowthTime = reader.Read<FixedPointNumber>();

                mSnapshotTime = reader.ReadDateTime();
            }
        }
    }
}
