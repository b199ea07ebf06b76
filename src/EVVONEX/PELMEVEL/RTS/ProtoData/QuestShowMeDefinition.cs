/*
 * Describes what a quest's "show me" action points the player at (screen type, build tab, tag
 * filters, map, shop, campaign, temple, card and optional arrow) and reads it from a binary
 * stream.
 */
namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    using EVVONEX.Core;
    using EVVONEX.Core.Collections;
    using System.IO;

    public sealed class QuestShowMeDefinition
    {
        public string BattleMapName;
        public string BuildingFamily;
        /// <summary>
        /// Tag sets are bit vectors, presumably indexed by the ProtoUnitTag indices.
        /// </summary>
        public BitVector64 BuildingProhibitedUnitTags;
        public BitVector64 BuildingRequiredUnitTags;
        public int BuildMenuTabNumber;
        public string CampaignName;
        public ProtoId Card;
        public string ShopCategory;
        public ShowArrowDefinition ShowMeArrow;
        public ShowType Show;
        public string TempleDestination;

        /// <summary>
        /// Read order must match the stream. The arrow block is present only when the preceding
        /// boolean is true; otherwise ShowMeArrow is left as it was, null on a new instance.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            // Stored as an unsigned number cast to ShowType, so existing enum values must keep
            // their positions.
            this.Show = (ShowType)reader.Read7BitEncodedUInt32();
            this.BuildMenuTabNumber = reader.Read7BitEncodedInt32();
            this.BuildingFamily = reader.ReadString();
            this.BattleMapName = reader.ReadString();
            this.BuildingRequiredUnitTags = reader.Read<BitVector64>(new BitVector64());
            this.BuildingProhibitedUnitTags = reader.Read<BitVector64>(new BitVector64());
            if (reader.ReadBoolean())
            {
                this.ShowMeArrow = new ShowArrowDefinition();
                this.ShowMeArrow.Load(reader);
            }
            this.ShopCategory = reader.ReadString();
            this.CampaignName = reader.ReadString();
            this.TempleDestination = reader.ReadString();
            this.Card = reader.Read<ProtoId>(new ProtoId());
        }

        /// <summary>
        /// Writes nothing to the stream and only raises a debug assertion; this type is only ever
        /// loaded here.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            BFDebug.Assert("ShowArrowDefinition can not be serialized on device");
        }
        #region  Enums

        /// <summary>
        /// Members take implicit values from 0 (None) to 16 (Temple); inserting or reordering
        /// members changes how saved data is read.
        /// </summary>
        public enum ShowType
        {
            None,
            Build,
            Battle,
            Train,
            Research,
            Upgrade,
            Defense,
            Pandora,
            CardCollection,
            CardUpgrade,
            SocialHub,
            Guild,
            Friends,
            Select,
            Shop,
            Profile,
            Temple
        }
        #endregion
    }
}
