/*
 * Holds one player's id, name, guild membership and in-app purchase transaction records, and
 * writes them to and reads them back from a versioned binary stream. An id of -1 marks an unset
 * player, and a guild id of -1 (InvalidGuildID) marks no guild. The BFID setter and HasGuild both
 * test against these markers. Save writes the fields in a fixed order, and Load reads them back in
 * the same order. The guild id comes last, so version 1 data, which lacks it, still loads.
 * ToDictionary exposes the same state as a keyed map.
 */
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using System.Collections.Generic;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Represents a player, with its guild and in-app purchase records
    /// </summary>
    public sealed class RTSPlayer : IRegisteredSerializable
    {
        /// <summary>
        /// Save writes this as its first value, and Load reads each field only if the stored
        /// version is high enough. Raise it when appending a field to Save, and add a matching
        /// version branch in Load.
        /// </summary>
        private const ushort cVersion = 2;

        public const int MaxPlayerNameLength = 32;

        public const long InvalidGuildID = -1;
        
        /// <summary>
        /// Name of this player
        /// </summary>
        private string mName;
        
        /// <summary>
        /// The id of this player.
        /// </summary>
        private long mBFID = -1;

        private long mGuildId = -1;

        private List<string> mCompletedIAPTransactions; // Matching BFIPTransactionID/MixPanelID
        private Dictionary<string, string> mVerifiedIAPTransactions; // Key = matching BFIPTransactionID/MixPanelID, Value = ReceiptToken

        public RTSPlayer()
        {
            mName = string.Empty;
            // Both collections are created here and never reassigned. The properties hand out
            // these instances, and Load passes these same instances to the registry readers.
            mCompletedIAPTransactions = new List<string>();
            mVerifiedIAPTransactions = new Dictionary<string, string>();
        }

        /// <summary>
        /// Constructor for the RTSPlayer.
        /// </summary>
        /// <param name="sim">Simulation the player belongs to</param>
        /// <param name="bfid">Id of this player</param>
        public RTSPlayer( RTSSimulation sim, long bfid ) : this()
        {
            mBFID = bfid;
        }

        /// <summary>
        /// The name of this player.
        /// </summary>
        public string Name
        {
            get
            {
                // A null or empty stored name shows as the generated-name prefix followed by the
                // id; for example, id 42 gives that prefix plus "42". RawName returns the stored
                // value unchanged.
                return string.IsNullOrEmpty(mName) ? RTSData.ProtoGlobals.GeneratedNameString + mBFID : mName;
            }
            set
            {
                mName = value;
            }
        }

        public string RawName
        {
            get
            {
                return mName;
            }
        }

        /// <summary>
        /// The bfid of this player.
        /// </summary>
        public long BFID
        {
            get
            {
                return mBFID;
            }
            set
            {
                // Any non-negative id counts as already set, because -1 is the unset default.
                if (mBFID >= 0)
                {
                    BFDebug.Assert("Cannot change the bfid once it is set"); //Asserts that the mBFID has not been set before
                }

                mBFID = value;
            }
        }

        public void DebugChangePlayerBFID( long newBFID )
        {
            mBFID = newBFID;
        }

        public long GuildID
        {
            get
            {
                return mGuildId;
            }
            set
            {
                mGuildId = value;
            }
        }

        public bool HasGuild
        {
            get
            {
                return GuildID != (long)RTSPlayer.InvalidGuildID;
            }
        }

        public List<string> CompletedIAPTransactions
        {
            get { return mCompletedIAPTransactions; }
        }

        public Dictionary<string, string> VerifiedIAPTransactions
        {
            get { return mVerifiedIAPTransactions; }
        }

        public Dictionary<string, object> ToDictionary()
        {
            // The transaction list and dictionary are put into the map by reference, so later
            // changes to the player's transactions show through the returned dictionary.
            Dictionary<string, object> ret = new Dictionary<string, object>()
            {
                {"name", mName},
                {"bfid", mBFID},
                {"gid", mGuildId},
                {"iap_transactions", new Dictionary<string,object>() { 
                    {"completed",CompletedIAPTransactions},
                    {"verified",VerifiedIAPTransactions},
                }}
            };

            return ret;
        }

        #region saving & loading
        public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);

            writer.Write(mBFID);
            writer.Write(mName);
            registry.WriteList(writer, mCompletedIAPTransactions);
            registry.WriteDictionary(writer, mVerifiedIAPTransactions);

            // Written after the transaction collections to match the version 2 layout that Load
            // expects.
            writer.Write(mGuildId);
        }

        public void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            var version = reader.ReadVersion(cVersion, null);

            if (version >= 1)
            {
                mBFID = reader.ReadInt64();
                mName = reader.ReadString();
                registry.ReadList(reader, true, mCompletedIAPTransactions);
                registry.ReadDictionary(reader, true, mVerifiedIAPTransactions);
            }
            

            // Version 1 data has no guild id, so the field keeps its prior value, which is -1 for
            // a newly constructed player.
            if( version >= 2 )
            {
                mGuildId = reader.ReadInt64();
            }
            
        }
        #endregion saving & loading
    }
}
