/*
 * Restores what RemoveAllCardsFromFoundationCommand cached. It refills the builder, then puts each
 * cached card back under its cached instance id, then appends the saved interior wall lists and
 * rebuilds the walls. Last, it clears the undo cache so the same restore cannot run twice. The
 * command carries no data of its own: only the version is serialized.
 */
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// <para>undoes RemoveCardFromFoundationCommand or RemoveAllCardsFromFoundationCommand.</para>
    /// </summary>
    public sealed class UndoRemoveFromFoundationCommand : BuilderUserCommand
    {
        const ushort cVersion = 1;

        /// <summary>
        /// <para>For use by the serialization system.</para>
        /// </summary>
        public UndoRemoveFromFoundationCommand()
        {
        }

        /// <summary>
        /// TownBuilder requirements test.
        /// </summary>
        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            // No checks are made. With an empty cache, execution only refills the builder and
            // rebuilds the existing walls.
            bool result = true;

            return result;
        }

        /// <summary>
        /// <para>Fills the foundation with the cached values.</para>
        /// </summary>
        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            // The refill happens first, so the cached cards are placed onto freshly filled
            // foundations.
            builderSim.FillBuilderWithExpansionsAndFoundations();
            // Each key is a building instance id and each value is the card ProtoId that was
            // cached when it was removed.
            foreach (KeyValuePair<int, ProtoData.ProtoId> kv in builderSim.UndoBuildingCache)
            {
                builderSim.AddCardToFoundation(kv.Key, kv.Value);
            }

            // These calls reverse the removal step, which copied the interior walls into these
            // caches and then cleared the interior lists. Here the cached walls are appended back.
            EVVONEX.Core.HelperExtensions.AddList(builderSim.InteriorWallsNorth, builderSim.NorthWallCache);
            EVVONEX.Core.HelperExtensions.AddList(builderSim.InteriorWallsEast, builderSim.EastWallCache);
            EVVONEX.Core.HelperExtensions.AddList(builderSim.InteriorWallsSouth, builderSim.SouthWallCache);
            EVVONEX.Core.HelperExtensions.AddList(builderSim.InteriorWallsWest, builderSim.WestWallCache);
            // rebuild walls
            RTSWallBuilder.UpdateWalls(builderSim, false, false);

            // The cache must stay intact until every card and wall has been restored.
            builderSim.ClearUndoCache();
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            writer.Write(cVersion);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            // Nothing follows the version, so no version-specific fields are read.
            ushort version = reader.ReadVersion(cVersion);
        }
    }
}
