using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Brings a saved player up to the current data, one numbered step at a time, each step run
    /// once per player.
    /// </summary>
    public sealed class MigrationManager : IRegisteredSerializable
    {
        private const ushort cVersion = 1;

        /// <summary>
        /// The number of migration steps there are.
        /// </summary>
        public const int cCurrentMigration = 1;

        public RTSBuilderSim mSimulation;

        private int mMigrationsDone;

        /// <summary>
        /// Runs the steps the player has not had yet.
        /// </summary>
        public void MigratePlayer()
        {
            if (mSimulation == null)
            {
                return;
            }

            while (mMigrationsDone < cCurrentMigration)
            {
                mMigrationsDone++;
                switch (mMigrationsDone)
                {
                    case 1:
                        MigrateStarsAboveMaxToTokens();
                        break;
                }
            }
        }

        /// <summary>
        /// Step 1: a card above its card's top star (the data lowered it) goes back to the top,
        /// and each star taken off becomes the tokens that star is worth.
        /// </summary>
        private void MigrateStarsAboveMaxToTokens()
        {
            foreach (KeyValuePair<ProtoId, RTSCardInstanceData> pair in mSimulation.CardManager.CardInventory)
            {
                RTSCardInstanceData card = pair.Value;
                ProtoCard proto = card.Proto;
                if (proto == null || proto.MaxStars <= 0 || card.Stars <= proto.MaxStars)
                {
                    continue;
                }

                for (int star = card.Stars; star > proto.MaxStars; star--)
                {
                    card.TokenCount += proto.GetTokensToGrantMigration(star);
                }

                card.SetStar(proto.MaxStars, mSimulation);
            }
        }

        public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);
            writer.Write7BitEncodedInt32(mMigrationsDone);
        }

        public void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            ushort version = reader.ReadVersion(cVersion);
            if (version >= 1)
            {
                mMigrationsDone = reader.Read7BitEncodedInt32();
            }
        }
    }
}
