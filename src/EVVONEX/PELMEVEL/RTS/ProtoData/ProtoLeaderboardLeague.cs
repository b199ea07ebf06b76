using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Localization;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// A league of leaderboard tiers; a tier belongs to the league whose Id is its CategoryId.
    /// </summary>
    public sealed class ProtoLeaderboardLeague : IStreamSerializable
    {
        public string Id = string.Empty;
        public LocalizedString FriendlyName = LocalizedString.Uninitialized;
        public string Banner = string.Empty;
        /// <summary>
        /// Hex colour of the league's text.
        /// </summary>
        public string Color = string.Empty;

        /// <summary>
        /// The league's tiers, lowest trophy minimum first.
        /// </summary>
        public List<ProtoLeaderboardTier> GetTiers()
        {
            var tiers = new List<ProtoLeaderboardTier>();
            foreach (ProtoLeaderboardTier tier in RTSData.LoadedData.GetProtoInstances<ProtoLeaderboardTier>())
            {
                if (tier.CategoryId == Id)
                {
                    tiers.Add(tier);
                }
            }
            tiers.Sort((a, b) => a.TrophyMin.CompareTo(b.TrophyMin));
            return tiers;
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(Id);
            writer.Write7BitEncodedInt32(FriendlyName.ID);
            writer.Write(Banner);
            writer.Write(Color);
        }

        public void Load(BinaryReader reader)
        {
            Id = reader.ReadString();
            FriendlyName.Load(reader);
            Banner = reader.ReadString();
            Color = reader.ReadString();
        }
    }
}
