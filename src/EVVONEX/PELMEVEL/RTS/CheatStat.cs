using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using System;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// We run into integer overflow a lot.
    /// Track a bunch of random builder statistics to try to catch cheaters as they bump up against these limits.
    /// This struct helps hold all the random statistics.
    /// </summary>
    public struct CheatStat : IStreamSerializable
    {
        // What category does this stat belong to?
        // This goes into the actual Log as a tag.
        // A category is a tag has special semantic meaning in our
        // logging pipeline (i.e. to build dashboards out of)
        public CheatCategory Category;

        // What type of stat is this?
        // .e.g. Types could be "gold", "wood", or "Walls Upgraded"
        // This goes into the Message portion of the Log which is
        // treated as free-form text. As such we should do everything
        // we can to make this path be consistent and as short as
        // possible.
        public string Type;

        // Use this to associate a string with a stat.
        // For example: perhaps we want to capture the asset_path of the
        // item that was built by the player.
        // NOTE: Turns out this is already available with the suffix of
        // of the action name.
        public string Tag;

        // How much resource/progess does this stat track?
        public double Amount;

        // File format: Needed for Versioning
        private const ushort cVersion = 1;

        //----------------------------------------------------------------------
        /// <summary>
        /// Construct a CheatStat with all possible fields......
        /// It is recommended that you use the simpler ForX functions to
        /// create your CheatStat
        /// </summary>
        /// <param name="category">the category to associated with the stat</param>
        /// <param name="type">the type of the stat being tracked i.e. gold, wood,
        /// or even an action.</param>
        /// <param name="tag">an optiona tag to associated with this stat i.e. asset_path
        /// to help give more context to this stat.</param>
        /// <param name="amount">How much has this stat consumed or progressed?</param>
        private CheatStat(CheatCategory category, string type = null, string tag = null, double amount = 0)
        {
            // Type and Tag may be null; Save writes them with WriteId, which keeps null distinct
            // from an empty string.
            Category = category;
            Type = type;
            Tag = tag;
            Amount = amount;
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// Logging hook for the CheatStat; does nothing in this build.
        /// </summary>
        /// <param name="cheater">Which RTSBuilderSim owns this CheatStat?</param>
        public void Log(RTSBuilderSim cheater)
        {
        }

        //----------------------------------------------------------------------
        public void Save(BinaryWriter writer)
        {
            // Version: support versioning
            writer.Write(cVersion);

            // write out category
            writer.Write7BitEncodedUInt32((uint)this.Category);

            // Type, Tag
            // More efficient than Write(string), as WriteId supports null strings.
            writer.WriteId(this.Type);
            writer.WriteId(this.Tag);

            // Amount
            // Since our Amount is tracked as a double, supports decimal
            // amounts.
            writer.Write(this.Amount);
        }

        //----------------------------------------------------------------------
        public void Load(BinaryReader reader)
        {
            // Fields are read in the exact order Save writes them: version, 7-bit category, Type,
            // Tag, then Amount as a double.
            reader.ReadVersion(cVersion);
            // Category is stored as a 7-bit encoded unsigned value, so CheatCategory values should
            // stay non-negative.
            Category = (CheatCategory)reader.Read7BitEncodedUInt32();
            Type = reader.ReadId();
            Tag = reader.ReadId();
            Amount = reader.ReadDouble();
        }

        //----------------------------------------------------------------------
        // Factory Methods:
        // Use these to create new CheatStats for each CheatCategory.
        //----------------------------------------------------------------------
        public static CheatStat ForEconomy(string type = null, string tag = null, double amount = 0)
        {
            // Each factory fixes the category; type, tag and amount default to null, null and 0.
            return new CheatStat(CheatCategory.Economy, type, tag, amount);
        }

        public static CheatStat ForBuilder(string type = null, string tag = null, double amount = 0)
        {
            return new CheatStat(CheatCategory.Builder, type, tag, amount);
        }

        public static CheatStat ForBattle(string type = null, string tag = null, double amount = 0)
        {
            return new CheatStat(CheatCategory.Battle, type, tag, amount);
        }

        public static CheatStat ForGuild(string type = null, string tag = null, double amount = 0)
        {
            return new CheatStat(CheatCategory.Guild, type, tag, amount);
        }

        public static CheatStat ForOther(string type = null, string tag = null, double amount = 0)
        {
            return new CheatStat(CheatCategory.Other, type, tag, amount);
        }
    }
}
