/*
 * Declares the small types nested in the builder sim: enums for transaction categories, gem price
 * tables and debug flag bits, a wall line, and serializable records for shared friend cards, mail
 * gifts, shared card usage and command validation. Each record writes its own version first. On
 * load it reads a group of fields only when the stored version is new enough, so older data keeps
 * the field defaults. CommandValidationData takes every resource amount from a sim so that two
 * copies can be compared, listing each resource that differs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed partial class RTSBuilderSim
    {
        /// <summary>
        /// Why resources moved, stored under "category" in the session data of a grant or cost.
        /// </summary>
        public enum transactionType
        {
            ShopPurchase,
            Other,
            GemForResource,
            BattleRewardPVP,
            PurchaseResource,
            NameChange,
            CreateGuild,
            Debug,
            BuyInternalWall,
            StartPVP,
            StartPVE,
            GiftReceive,
            UseFriendCard,
        }

        /// <summary>
        /// Which pair of gem price tables GetPremiumCostForTime reads.
        /// </summary>
        public enum CostForTime
        {
            Default,
            GodSwitch,
            Chest,
        }

        /// <summary>
        /// Bit indices of the per-player debug switches.
        /// </summary>
        public enum DebugFlags
        {
            IgnoreBuildingRequirements,
            SkipBattleCutscenes,
        }

        /// <summary>
        /// A straight run of interior wall cells, both ends included.
        /// </summary>
        public struct WallLine
        {
            public Vec2i16 start;
            public Vec2i16 end;
        }

        /// <summary>
        /// A card a friend shares for battles.
        /// </summary>
        public sealed class SharedFriendData : IRegisteredSerializable
        {
            /// <summary>
            /// Version 2 adds source; data written at version 1 loads with source left at its
            /// default, Friend.
            /// </summary>
            private const ushort cVersion = 2;

            /// <summary>
            /// Where the shared card comes from (shown on the card's row).
            /// </summary>
            public enum Source
            {
                Friend,
                Guild,
                Suggested,
            }

            public RuntimeCardReference SharedCard = RuntimeCardReference.Null;
            public long BFID = -1;
            public string PlayerName = string.Empty;
            public Source source = Source.Friend;

            public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
            {
                writer.Write(cVersion);
                writer.Write(SharedCard);
                writer.Write(BFID);
                // A null name is written as empty, so Load always reads a string back.
                writer.Write(PlayerName ?? string.Empty);
                // The enum is stored as a 7-bit encoded int and cast straight back in Load, so
                // each member's numeric value is part of the saved format.
                writer.Write7BitEncodedInt32((int)source);
            }

            public void Load(SerializationTypeRegistry registry, BinaryReader reader)
            {
                ushort version = reader.ReadVersion(cVersion);
                // Fields are read in groups by version: nothing for a version below 1, and source
                // only from version 2.
                if (version >= 1)
                {
                    SharedCard = reader.Read<RuntimeCardReference>();
                    BFID = reader.ReadInt64();
                    PlayerName = reader.ReadString();
                }

                if (version >= 2)
                {
                    source = (Source)reader.Read7BitEncodedInt32();
                }
            }
        }

        /// <summary>
        /// A card gift received by mail, and whether it has been claimed.
        /// </summary>
        public sealed class GiftData : IRegisteredSerializable
        {
            /// <summary>
            /// Version 1 holds every field, so Load reads all of them or none.
            /// </summary>
            private const ushort cVersion = 1;

            public ProtoId GiftId = ProtoId.Null;
            public int Qty;
            public long FromBFID;
            public string FromUsername = string.Empty;
            public string MailId = string.Empty;
            public DateTime ExpireTime;
            public bool Claimed;

            public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
            {
                writer.Write(cVersion);
                writer.Write(GiftId);
                writer.Write(Qty);
                writer.Write(FromBFID);
                // Null strings are written as empty so ReadString in Load always finds a string.
                writer.Write(FromUsername ?? string.Empty);
                writer.Write(MailId ?? string.Empty);
                writer.Write(ExpireTime);
                writer.Write(Claimed);
            }

            public void Load(SerializationTypeRegistry registry, BinaryReader reader)
            {
                ushort version = reader.ReadVersion(cVersion);
                if (version >= 1)
                {
                    GiftId = reader.Read<ProtoId>();
                    Qty = reader.ReadInt32();
                    FromBFID = reader.ReadInt64();
                    FromUsername = reader.ReadString();
                    MailId = reader.ReadString();
                    ExpireTime = reader.ReadDateTime();
                    Claimed = reader.ReadBoolean();
                }
            }
        }

        /// <summary>
        /// How often a friend's shared card has been used since FirstUseTimestamp.
        /// </summary>
        public sealed class SharedCardUsageData : IRegisteredSerializable
        {
            private const ushort cVersion = 1;

            public bool Ready;
            public int NumUses;
            public DateTime FirstUseTimestamp = DateTime.MinValue;

            public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
            {
                writer.Write(cVersion);
                writer.Write(Ready);
                writer.Write(NumUses);
                writer.Write(FirstUseTimestamp);
            }

            public void Load(SerializationTypeRegistry registry, BinaryReader reader)
            {
                ushort version = reader.ReadVersion(cVersion);
                if (version >= 1)
                {
                    Ready = reader.ReadBoolean();
                    NumUses = reader.ReadInt32();
                    FirstUseTimestamp = reader.ReadDateTime();
                }
            }
        }

        /// <summary>
        /// What the server compares after replaying a batch of commands: the resources the client
        /// had when it sent them.
        /// </summary>
        public sealed class CommandValidationData : ICommandValidationData
        {
            private const ushort cVersion = 1;

            /// <summary>
            /// One entry per resource index, 0 to cMaxBuilderResources - 1; the same index is cast
            /// to RTSResource in the constructor and in error messages.
            /// </summary>
            public FixedPointNumber[] Resources = new FixedPointNumber[cMaxBuilderResources];

            /// <summary>
            /// Used when loading; Resources is already allocated at full length with default
            /// values.
            /// </summary>
            public CommandValidationData()
            {
            }

            /// <summary>
            /// Reads each resource through GetResourceAmount by casting its index to RTSResource.
            /// </summary>
            public CommandValidationData(RTSBuilderSim sim)
            {
                for (int i = 0; i < cMaxBuilderResources; i++)
                {
                    Resources[i] = sim.GetResourceAmount((RTSResource)i);
                }
            }

            /// <summary>
            /// Data of another type fails at once; otherwise every resource is compared instead of
            /// stopping at the first difference, so errors_ collects all mismatches.
            /// </summary>
            public bool Matches(ICommandValidationData other_, ref List<string> errors_)
            {
                CommandValidationData other = other_ as CommandValidationData;
                if (other == null)
                {
                    errors_.ConditionallyAdd("Validation data of another kind");
                    return false;
                }

                bool matches = true;
                for (int i = 0; i < cMaxBuilderResources; i++)
                {
                    if (Resources[i] != other.Resources[i])
                    {
                        // For example, with 100 of resource 0 on this side and 90 on the other,
                        // the message names that resource followed by ": 100 != 90", and the loop
                        // goes on to the next index.
                        errors_.ConditionallyAdd(string.Format("{0}: {1} != {2}", (RTSResource)i, Resources[i], other.Resources[i]));
                        matches = false;
                    }
                }

                return matches;
            }

            public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
            {
                writer.Write(cVersion);
                // Exactly cMaxBuilderResources values follow the version, so Load reads them back
                // with the same count.
                for (int i = 0; i < cMaxBuilderResources; i++)
                {
                    writer.Write(Resources[i]);
                }
            }

            public void Load(SerializationTypeRegistry registry, BinaryReader reader)
            {
                ushort version = reader.ReadVersion(cVersion);
                if (version >= 1)
                {
                    for (int i = 0; i < cMaxBuilderResources; i++)
                    {
                        Resources[i] = reader.Read<FixedPointNumber>();
                    }
                }
            }
        }
    }
}
