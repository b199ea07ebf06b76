using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Math;

using UnityEngine;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// <para>Removes all cards from the town builder foundation.</para>
    /// </summary>
    public sealed class RemoveAllCardsFromFoundationCommand : BuilderUserCommand
    {
        //--------------------------------------------------------------------
        // Version History
        //
        // 1 - moved to builder sim.  previously on server, now on client.
        //--------------------------------------------------------------------
        const ushort cVersion = 1;

        /// <summary>
        /// <para>For use by the serialization system.</para>
        /// </summary>
        public RemoveAllCardsFromFoundationCommand()
        {
        }

        /// <summary>
        /// TownBuilder requirements test.
        /// </summary>
        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            bool result = true;

            // No checks are made; any builder state is accepted.
            return result;
        }

        /// <summary>
        /// <para>Fills the foundation with removes all cards from the foundation.</para>
        /// </summary>
        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            //clear out last undo
            builderSim.ClearUndoCache();

            // The loop walks backwards because RemoveCardFromFoundation may drop entries from
            // Buildings while the loop is running.
            for (int index = builderSim.Buildings.Count - 1; index >= 0; index--)
            {
                // Walls, foundations and expansion blockers stay in place; only removable
                // buildings are taken off.
                RTSBuilderObject building = builderSim.Buildings[index];
                //remove all buildings on the foundation - not the walls, foundations, or expansion blockers
                if (building.IsRemovable && !building.IsWall && !building.ProtoBuilding.IsFoundation && !building.IsExpansionBlocker)
                {
                    //cache instance id and card id
                    builderSim.UndoBuildingCache.Add(building.InstanceID, building.AssociatedCard);
                    // The instance id and card are cached before the removal, so the undo command
                    // can put the same card back on the same id.
                    builderSim.RemoveCardFromFoundation(building.InstanceID, true, true, false, true);
                }
            }

            // This puts the empty foundations back before the interior walls are moved into their
            // caches.
            builderSim.FillBuilderWithExpansionsAndFoundations();

            // Each side's interior walls are copied into that side's cache and then cleared, so
            // the undo can restore all four sides.
            EVVONEX.Core.HelperExtensions.AddList(builderSim.NorthWallCache, builderSim.InteriorWallsNorth);
            builderSim.InteriorWallsNorth.Clear();
            EVVONEX.Core.HelperExtensions.AddList(builderSim.EastWallCache, builderSim.InteriorWallsEast);
            builderSim.InteriorWallsEast.Clear();
            EVVONEX.Core.HelperExtensions.AddList(builderSim.SouthWallCache, builderSim.InteriorWallsSouth);
            builderSim.InteriorWallsSouth.Clear();
            EVVONEX.Core.HelperExtensions.AddList(builderSim.WestWallCache, builderSim.InteriorWallsWest);
            builderSim.InteriorWallsWest.Clear();
            
            // The walls are rebuilt only after all four interior lists are empty.
            RTSWallBuilder.UpdateWalls(builderSim, false, false);
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            writer.Write(cVersion);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            // Version 1 carries no data of its own beyond the base.
            ushort version = reader.ReadVersion(cVersion);
        }
    }
}
