using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// <para>Collect resources from a building.</para>
    /// </summary>
    public sealed class CollectResourceCommand : BuilderUserCommand
    {
        //--------------------------------------------------------------------
        // Version History
        //
        // 1 - Moved to Builder sim.  Previously on server, now on client.
        //--------------------------------------------------------------------
        const ushort cVersion = 1;

        /// <summary>
        /// -1 means no building has been chosen; the parameterless constructor leaves it so until
        /// Load or the caller sets it.
        /// </summary>
        public int BuildingId = -1;

        /// <summary>
        /// <para>For use by the serialization system.</para>
        /// </summary>
        public CollectResourceCommand()
        {
        }

        /// <summary>
        /// <para>Create a command which collects resources from a building.</para>
        /// </summary>
        public CollectResourceCommand(int buildingId)
        {
            BuildingId = buildingId;
        }

        /// <summary>
        /// <para>Test the current game state and determine if the command can be properly executed.</para>
        /// </summary>
        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            bool result = true;

            // supplied by edit player
            RTSBuilderObject building = builderSim.InstanceTable.GetBuildingByInstanceID(BuildingId);
            if (building == null)
            {
                errors.ConditionallyAdd("Failed getting building by id.", true);
                result = false;
            }
            else
            {
                // Any result from the building replaces the default true; the building may add its
                // own messages to errors.
                result = building.CanCollectResource(false, errors);
            }

            return result;
        }

        /// <summary>
        /// <para>Collects the resources (if possible).</para>
        /// </summary>
        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            RTSBuilderObject building = builderSim.InstanceTable.GetBuildingByInstanceID(BuildingId);
            // The building was checked in BuilderRequirementsMet, so a miss here is treated as an
            // error and nothing is collected.
            if (building == null)
            {
                BFDebug.Assert("building == null");
                return;
            }
            building.CollectResource();
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            writer.Write(cVersion);

            // This is a plain 4-byte Int32, unlike the 7-bit encoding in
            // RemoveCardFromFoundationCommand; Load must read it the same way.
            writer.Write(BuildingId);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            ushort version = reader.ReadVersion(cVersion);

            if (version >= 1)
            {
                BuildingId = reader.ReadInt32();
            }
        }
    }
}
