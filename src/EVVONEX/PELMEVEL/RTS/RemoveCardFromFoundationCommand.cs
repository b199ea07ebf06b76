/*
 * Removes one placed building card from the town builder foundation, picked by its instance id.
 * BuilderRequirementsMet checks the building, its card instance and the building proto behind that
 * card, and adds one message to errors for each failed check. BuilderExecute then hands the id to
 * the sim's removal routine and empties the undo cache. Save and Load write and read the id after
 * the base data and the version, in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// <para>Removes a card from the town builder foundation.</para>
    /// </summary>
    public sealed class RemoveCardFromFoundationCommand : BuilderUserCommand
    {
        //--------------------------------------------------------------------
        // Version History
        //
        // 1 - moved to builder sim.  previously on server, now on client.
        //--------------------------------------------------------------------
        const ushort cVersion = 1;

        /// <summary>
        /// Instance id looked up in builderSim.InstanceTable. It stays -1 unless the constructor or
        /// Load sets it.
        /// </summary>
        public int BuildingId = -1;

        /// <summary>
        /// <para>For use by the serialization system.</para>
        /// </summary>
        public RemoveCardFromFoundationCommand()
        {
        }

        /// <summary>
        /// <para>Create a command which removes a card from the foundation.</para>
        /// </summary>
        public RemoveCardFromFoundationCommand(int buildingId)
        {
            BuildingId = buildingId;
        }

        /// <summary>
        /// TownBuilder requirements test.
        /// </summary>
        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            bool result = true;

            // A null lookup fails the command. Every later check depends on this object.
            RTSBuilderObject rtsBuilderObject = builderSim.InstanceTable.GetBuildingByInstanceID(BuildingId);
            if (rtsBuilderObject == null)
            {
                errors.ConditionallyAdd("Failed getting building by id.", true);
                result = false;
            }
            else if (rtsBuilderObject.ProtoBuilding == null)
            {
                errors.ConditionallyAdd("object specified is not a building: " + rtsBuilderObject.Proto.Name, true);
                result = false;
            }
            else if (rtsBuilderObject.AssociatedCard.IsNull)
            {
                errors.ConditionallyAdd("object specified does not have an associated card: " + rtsBuilderObject.ProtoBuilding.Name, true);
                result = false;
            }

            // Only a missing object stops the checks early. If ProtoBuilding is null or
            // AssociatedCard is null, result is already false, but the card checks still run, so
            // errors can hold more than one message.
            if (rtsBuilderObject == null)
            {
                return result;
            }

            // The card instance is found through the building's AssociatedCard id, not through
            // BuildingId.
            RTSCardInstanceData rtsCard = builderSim.CardManager.GetInstance(rtsBuilderObject.AssociatedCard);
            if (rtsCard == null)
            {
                errors.ConditionallyAdd("CardInstance is null.  index:" + rtsBuilderObject.AssociatedCard, true);
                result = false;
            }
            else if (rtsCard.Proto == null)
            {
                errors.ConditionallyAdd("ProtoCard is null.", true);
                result = false;
            }
            else if (rtsCard.Proto.IsBuildingCard == false)
            {
                errors.ConditionallyAdd("ProtoCard is not a building: " + rtsCard.Proto.Name, true);
                result = false;
            }
            else if (rtsCard.AssociatedInstanceIds.Count == 0)
            {
                // An empty AssociatedInstanceIds list means the card has no placed instance, so
                // there is nothing to remove.
                errors.ConditionallyAdd("ProtoCard is not placed: " + rtsCard.Proto.Name, true);
                result = false;
            }
            else if (rtsCard.Proto.Removable == false)
            {
                errors.ConditionallyAdd("Building cannot be removed from town", true);
                result = false;
            }
            else
            {
                // test foundation specific stuff
                ProtoBuilding proto = (ProtoBuilding)rtsCard.GetAssociatedProto();
                // The explicit cast throws if the associated proto is not a ProtoBuilding, so this
                // branch only covers a null proto. A building also passes only if its
                // FoundationName is non-empty.
                if (proto == null)
                {
                    errors.ConditionallyAdd("ProtoBuilding is null.", true);
                    result = false;
                }
                else if (string.IsNullOrEmpty(proto.FoundationName))
                {
                    errors.ConditionallyAdd("ProtoBuilding does belong on a foundation: " + proto.Name, true);
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// <para>Removes the card from the foundation.</para>
        /// </summary>
        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            // remove card, cache it for undoing
            builderSim.RemoveCardFromFoundation(BuildingId, true, true, false, true);
            // The cache is cleared after the removal. RemoveAllCardsFromFoundationCommand does the
            // opposite: it clears first, then records each removed building in UndoBuildingCache.
            builderSim.ClearUndoCache();
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            writer.Write(cVersion);

            // This uses the 7-bit encoded form, not the plain Int32 that CollectResourceCommand
            // writes. Load must read it back with Read7BitEncodedInt32, after the base data and
            // the version.
            writer.Write7BitEncodedInt32(BuildingId);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            ushort version = reader.ReadVersion(cVersion);

            if (version >= 1)
            {
                // A record whose version is below 1 leaves BuildingId at -1.
                BuildingId = reader.Read7BitEncodedInt32();
            }
        }
    }
}
