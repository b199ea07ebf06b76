/*
 * AttackRecord holds the outcome of one attack: the attacker and defender, trophy change, stars,
 * start time and duration, resources lost and stolen, damage per unit type, and status flags. Save
 * writes the fields in a fixed order after a version number. Load reads that number and then reads
 * only the blocks that data version holds, so older saved layouts still load. The Base64 methods
 * wrap the same registry path to turn a record into a string and back. Small helpers tell whether
 * a player attacked or defended, whether the stored proto data version is in an accepted list, and
 * whether enough time has passed since the last share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class AttackRecord : IRegisteredSerializable
    {
        /// <summary>
        /// Written first by Save and passed to ReadVersion in Load. Any change to the field layout
        /// needs this raised and a matching version-gated block added to Load.
        /// </summary>
        private const ushort cVersion = 11;

        #region Save & Load

        public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            // Load picks which blocks to read from this number, so the write order below must
            // match Load's read order exactly.
            writer.Write(cVersion);

            writer.Write7BitEncodedInt64(mRecordId);
            writer.Write7BitEncodedInt32(mTrophyDelta);
            writer.Write7BitEncodedInt32(mNumStars);
            writer.Write(mStartTime);
            writer.Write7BitEncodedInt32(mDuration);

            registry.Write(writer, mDefenderInfo);
            registry.Write(writer, mAttackerInfo);

            writer.Write(mProcessed);
            writer.Write(mViewed);

            // Save never writes mHasReplay. Load reads that value only for versions 3 to 10 and
            // then drops it, so HasReplay is not kept across a save and load.
            writer.WriteId(ProtoDataVersion);

            registry.Write(writer, mTotalResourcesLost);
            registry.Write(writer, mTotalResourcesStolen);

            // Keys are cast to uint for 7-bit encoding, and Load casts them back to int, so a key
            // of -1 comes back as -1.
            writer.WriteDictionary(mDamageMap, (w, k) => w.Write7BitEncodedUInt32((uint)k), (w, v) => w.Write(v));

            writer.Write(mIsAvenge);
            writer.Write(mClaimed);
            writer.Write(mIsFTUE);
            writer.Write(SharedTime); // Added in V10
        }

        public void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            // Each block below is gated on this value. Fields a version lacks keep their
            // field-initializer or constructor defaults.
            var version = reader.ReadVersion(cVersion);

            if (version >= 1)
            {
                mRecordId = reader.Read7BitEncodedInt64();
                mTrophyDelta = reader.Read7BitEncodedInt32();
                mNumStars = reader.Read7BitEncodedInt32();
                mStartTime = reader.ReadDateTime();
                mDuration = reader.Read7BitEncodedInt32();

                mDefenderInfo = registry.Read<UserInfo>(reader);
                mAttackerInfo = registry.Read<UserInfo>(reader);

                mProcessed = reader.ReadBoolean();
                mViewed = reader.ReadBoolean();
            }

            // Versions 2 and 3 stored an int and two fixed-point values that are no longer kept.
            // They are read and thrown away only so the following fields line up.
            if (version >= 2 && version < 4)
            {
                reader.Read7BitEncodedInt32();
                reader.Read<FixedPointNumber>(default(FixedPointNumber));
                reader.Read<FixedPointNumber>(default(FixedPointNumber));
            }

            if (version >= 3)
            {
                ProtoDataVersion = reader.ReadId();

                // Before version 11 a nullable replay flag followed here. It is consumed to
                // advance the stream, then reset to null.
                if (version < 11)
                {
                    reader.ReadNullable(out mHasReplay);
                    mHasReplay = null;
                }
            }

            if (version >= 4)
            {
                mTotalResourcesLost = registry.Read<RaidableResources>(reader);
                mTotalResourcesStolen = registry.Read<RaidableResources>(reader);
            }

            if (version >= 5)
            {
                // Entries are read into the dictionary already held in mDamageMap, which is passed
                // as the target.
                reader.ReadDictionary<int, FixedPointNumber>(
                    r => (int) r.Read7BitEncodedUInt32(),
                    r => r.Read<FixedPointNumber>(default(FixedPointNumber)),
                    mDamageMap);
            }

            // Only version 6 carried this extra long, so it is skipped for that version alone.
            if (version == 6)
            {
                reader.Read7BitEncodedInt64();
            }
            
            if(version >= 7)
            {
                mIsAvenge = reader.ReadBoolean();
            }
            
            if (version >= 8)
            {
                mClaimed = reader.ReadBoolean();
            }
            
            if (version >= 9)
            {
                mIsFTUE = reader.ReadBoolean();
            }

            // For data older than version 10, SharedTime stays default(DateTime), which makes
            // CanShare return true.
            if (version >= 10)
            {
                SharedTime = reader.ReadDateTime();
            }
        }

        #endregion
        
        /// <summary>
        /// Starts at -1 until a RecordId is assigned.
        /// </summary>
        private long mRecordId = -1L;
        private int mTrophyDelta;
        private int mNumStars;
        private DateTime mStartTime;
        private int mDuration;

        private bool? mHasReplay;

        private UserInfo mDefenderInfo;
        private UserInfo mAttackerInfo;

        private bool mProcessed;
        private bool mViewed;
        private bool mClaimed;

        /// <summary>
        /// Public field rather than a property, and written last by Save.
        /// </summary>
        public DateTime SharedTime;
        
        private RaidableResources mTotalResourcesStolen = new RaidableResources();
        private RaidableResources mTotalResourcesLost = new RaidableResources();
        
        /// <summary>
        /// Damage per type of combat unit
        /// </summary>
        private Dictionary<int, FixedPointNumber> mDamageMap = new Dictionary<int, FixedPointNumber>();
        
        private bool mIsFTUE;
        
        private bool mIsAvenge;

        /// <summary>
        /// Both UserInfo objects are created here, so AttackerInfo and DefenderInfo are non-null
        /// even before Load. An empty ProtoDataVersion makes HasValidReplay return false until a
        /// version is set.
        /// </summary>
        public AttackRecord()
        {
            mAttackerInfo = new UserInfo();
            mDefenderInfo = new UserInfo();

            ProtoDataVersion = String.Empty;
        }

        #region Properties

        public long RecordId
        {
            get { return mRecordId; }
            set { mRecordId = value; }
        }

        /// <summary>
        /// Change in trophies, this is the net gain or loss in trophies for both Attacker and Defender
        /// </summary>
        public int TrophyDelta
        {
            get { return mTrophyDelta; }
            set { mTrophyDelta = value; }
        }

        public RaidableResources TotalResourcesStolen
        {
            get { return mTotalResourcesStolen; }
            set { mTotalResourcesStolen = value; }
        }
        public RaidableResources TotalResourcesLost
        {
            get { return mTotalResourcesLost; }
            set { mTotalResourcesLost = value; }
        }

        public int NumStars
        {
            get { return mNumStars; }
            set { mNumStars = value; }
        }

        public DateTime StartTime
        {
            get { return mStartTime; }
            set { mStartTime = value; }
        }
        public int Duration
        {
            get { return mDuration; }
            set { mDuration = value; }
        }

        public Dictionary<int, FixedPointNumber> DamageMap
        {
            get { return mDamageMap; }
            set { mDamageMap = value; }
        }
        
        /// <summary>
        /// Some data about which version of protobuf data is being used
        /// </summary>
        public string ProtoDataVersion { get; set; }

        public bool? HasReplay
        {
            get { return mHasReplay; }
            set { mHasReplay = value; }
        }

        public UserInfo DefenderInfo
        {
            get { return mDefenderInfo; }
        }

        public UserInfo AttackerInfo
        {
            get { return mAttackerInfo; }
        }

        public bool Processed
        {
            get { return mProcessed; }
            set { mProcessed = value; }
        }

        public bool Viewed
        {
            get { return mViewed; }
            set { mViewed = value; }
        }
        
        public bool Claimed
        {
            get { return mClaimed; }
            set { mClaimed = value; }
        }

        public bool IsFTUE
        {
            get { return mIsFTUE; }
            set { mIsFTUE = value; }
        }
        
        public bool IsAvenge
        {
            get { return mIsAvenge; }
            set { mIsAvenge = value; }
        }

        /// <summary>
        /// Any star at all counts as a defeat. For example, 1 star gives true and 0 gives false.
        /// </summary>
        public bool WasDefenderDefeated
        {
            get { return NumStars > 0; }
        }

        #endregion

        #region Utils

        /// <summary>
        /// True when the given id equals the attacker's BFID. A player whose id matches both sides
        /// would get true from both this and IsDefenseRecord.
        /// </summary>
        public bool IsOffenseRecord(long currentPlayerBfid)
        {
            return AttackerInfo.BFID == currentPlayerBfid;
        }

        public bool IsDefenseRecord(long currentPlayerBfid)
        {
            return DefenderInfo.BFID == currentPlayerBfid;
        }

        /// <summary>
        /// A null or empty ProtoDataVersion returns false, even if the list has an empty string.
        /// Otherwise the result is true only when some entry equals it under case-sensitive string
        /// ==. Calling with no arguments returns false.
        /// </summary>
        public bool HasValidReplay(params string[] validProtoVersions)
        {
            if (String.IsNullOrEmpty(ProtoDataVersion))
                return false;
            
            var foundVersion = false;
            
            foreach (var versionStr in validProtoVersions)   
            {
                if (versionStr == ProtoDataVersion)
                {
                    foundVersion = true;
                    break;
                }
            }

            return foundVersion
                ? true
                : false;
        }

        /// <summary>
        /// The key is computed by SimulationReplay from this record's data.
        /// </summary>
        public string ToReplayKey()
        {
            return SimulationReplay.CalculateReplayKey(this);
        }
        
        public bool CanShare(RTSBuilderSim sim)
        {
            // True only when strictly more than 8 hours (28800 seconds) have passed since
            // SharedTime. For example, shared at 00:00, a sim time of 08:00:00 gives exactly 28800
            // and returns false, while 08:00:01 returns true.
            return (sim.Now - SharedTime).TotalSeconds > TimeSpan.FromHours(8).TotalSeconds;
        }

        #endregion

        #region Base64 Serialization

        /// <summary>
        /// Goes through the registry's Write, which stores this record through the same versioned
        /// path as Save, and then Base64-encodes the bytes.
        /// </summary>
        public string SerializeToBase64()
        {
            return SimSerializationTypeRegistry.Instance.SerializeAndBase64Encode(
                    delegate (SerializationTypeRegistry reg, BinaryWriter writer)
                    {
                        reg.Write(writer, this);
                    });
        }

        /// <summary>
        /// Despite the name, this decodes and deserializes. It is the inverse of SerializeToBase64
        /// and reads the record back through the registry.
        /// </summary>
        public static AttackRecord SerializeFromBase64(string base64)
        {
            return SimSerializationTypeRegistry.Instance.Base64DecodeAndDeserialize<AttackRecord>(
                    base64,
                    delegate (SerializationTypeRegistry reg, BinaryReader reader)
                    {
                        var record = reg.Read<AttackRecord>(reader);
                        return record;
                    });
        }

        #endregion
    }
}
