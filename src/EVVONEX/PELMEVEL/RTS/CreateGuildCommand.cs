/*
 * Creates a guild for the player as a server-first builder command. The requirement check refuses
 * when the player already has a guild or the stored name is the empty string. It reports one
 * resource cost, read from the "create_guild_cost" property bag. On execution it records the
 * creation in the sim stats and fires a "join_guild" quest event. Its own serialized state is the
 * guild name, written after the base command's data.
 */
using System;
using System.IO;
using System.Collections.Generic;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Math;
using EVVONEX.Core;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Create a guild for the player, removing temp currency cost.
    /// </summary>
    public sealed class CreateGuildCommand : ServerFirstCommand
    {
        /// <summary>
        /// Built by GetCosts on its first call and then reused for the life of this command
        /// instance.
        /// </summary>
        private BuilderResourceCost[] mCosts = null;
        private string _guildName;

        public CreateGuildCommand()
            : base()
        {
        }

        public CreateGuildCommand(string guildName)
            : this()
        {
            _guildName = guildName;
        }

        #region Errors
        /// <summary>
        /// The plain text goes into the errors list, while the matching key is passed to
        /// RTSData.LocString to produce the requirement error.
        /// </summary>
        public const string cCurrentlyInGuild = "Currently in Guild";
        public const string cGuildNotSet = "Guild not set in Sim";
        public const string cGuildNameEmpty = "Guild name cannot be empty";

        public const string cCurrentlyInGuildKey = "currently_in_guild";
        public const string cGuildNameEmptyKey = "create_guild_name_empty_error";
        #endregion

        #region Requirements
        /// <summary>
        /// Runs both checks rather than stopping at the first failure, so both errors can be
        /// reported together. Returns false if either check fails.
        /// </summary>
        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors, List<string> requirementErrors)
        {
            var requirementsAreMet = true;

            if (builderSim.Player.HasGuild)
            {
                requirementsAreMet = false;
                errors.ConditionallyAdd(cCurrentlyInGuild);
                requirementErrors.ConditionallyAdd(RTSData.LocString(cCurrentlyInGuildKey));
            }

            if (_guildName == string.Empty)
            {
                requirementsAreMet = false;
                errors.ConditionallyAdd(cGuildNameEmpty);
                requirementErrors.ConditionallyAdd(RTSData.LocString(cGuildNameEmptyKey));
            }

            return requirementsAreMet;
        }
        #endregion

        #region Costs
        /// <summary>
        /// The sim argument is not read; the cost comes only from loaded data.
        /// </summary>
        public override BuilderResourceCost[] GetCosts(RTSBuilderSim sim)
        {
            if (mCosts == null)
            {
                var props = RTSData.LoadedData.GetProtoObject<ProtoPropertyBag>("create_guild_cost");
                var protoResourceId = props.GetProtoId("cost_id");
                var cost = props.GetInt("cost", 999);

                // cost_id must refer to a ProtoResource, since a direct cast throws on any other
                // proto type.
                var resourceCost = (ProtoResource)protoResourceId.Proto;
                Dictionary<string, object> packedResource = null;
                packedResource = new Dictionary<string, object>();
                // Tags the cost's transaction category as CreateGuild.
                packedResource.Add("category", RTSBuilderSim.transactionType.CreateGuild);
                // A single cost entry: the resource type with the amount converted to fixed point.
                mCosts = new BuilderResourceCost[] { new BuilderResourceCost(resourceCost.ResourceType, cost.ToFixedPointNumber(), packedResource) };
            }

            return mCosts;
        }
        #endregion

        #region Execution
        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            builderSim.SimStats.StoreCreateGuild();

            //A guild was created, trigger joining a guild quest for tutorial purposes
            if (builderSim != null)
            {
                // The other three fields are empty, and EventDescription.Matches treats empty
                // fields as wildcards. So any quest event whose first field matches "join_guild"
                // counts this.
                builderSim.QuestManager.OnEventFired(new EventDescription("join_guild", String.Empty, String.Empty, String.Empty));
            }
        }
        #endregion

        private const ushort cVersion = 2;

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
            writer.Write(_guildName);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            // The name is read only from data of version 2 or later, mirroring the order Save
            // wrote it.
            ushort ver = reader.ReadVersion(cVersion);

            if (ver >= 2)
            {
                _guildName = reader.ReadString();
            }
        }
    }
}
