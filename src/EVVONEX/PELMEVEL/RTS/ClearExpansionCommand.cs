/*
 * Checks and performs the clearing of one expansion plot, named by its building instance id.
 * BuilderRequirementsMet checks the plot and the price tier. GetCosts charges that tier's gold and
 * wood, and BuilderExecute clears the plot and rebuilds the walls. Both the check and the cost
 * read the next tier from the sim at the moment they run.
 */
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Clears a plot of expansion land bordering the town for the gold and wood of the next price
    /// tier; the plot becomes foundations and the walls move out around it.
    /// </summary>
    public sealed class ClearExpansionCommand : BuilderUserCommand
    {
        /// <summary>
        /// This is the only failure reported in requirementErrors as well as in errors.
        /// </summary>
        public const string cUpgradeHeadquartersError = "Upgrade your headquarters to clear";

        private const ushort cVersion = 1;

        public int BuildingId = -1;

        public ClearExpansionCommand()
        {
        }

        public ClearExpansionCommand(int buildingId)
        {
            BuildingId = buildingId;
        }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            // Runs before the instance lookup, so BuildingId is resolved against the table as this
            // call leaves it.
            builderSim.FillBuilderWithExpansionsAndFoundations();

            RTSBuilderObject expansion = builderSim.InstanceTable.GetBuildingByInstanceID(BuildingId);
            if (expansion == null || !expansion.IsExpansionBlocker || expansion.ExpansionData == null)
            {
                errors.ConditionallyAdd("Not expansion land.");
                return false;
            }

            if (!expansion.ExpansionData.IsFringeExpansion)
            {
                errors.ConditionallyAdd("Expansion does not border the town.");
                return false;
            }

            ProtoExpansionPriceTier tier = builderSim.GetNextExpansionPriceTier();
            ProtoTempleLevel templeLevel = builderSim.GetProtoTempleLevel();
            // Fails when there is no next tier, when the temple level is unknown or below the
            // tier's unlock level, or when the clear limit is reached. With ExpansionLimit 3,
            // three cleared plots already block a fourth.
            if (tier == null || templeLevel == null || tier.TempleLevelUnlocked > builderSim.GetTempleLevel()
                || builderSim.ClearedExpansionIds.Count >= templeLevel.ExpansionLimit)
            {
                errors.ConditionallyAdd(cUpgradeHeadquartersError);
                requirementErrors.ConditionallyAdd(cUpgradeHeadquartersError);
                return false;
            }

            return true;
        }

        public override BuilderResourceCost[] GetCosts(RTSBuilderSim builderSim)
        {
            ProtoExpansionPriceTier tier = builderSim.GetNextExpansionPriceTier();
            if (tier == null)
            {
                // With no next tier there is no price to return.
                return null;
            }

            Dictionary<string, object> categoryMetaData = new Dictionary<string, object>();
            categoryMetaData.Add("category", RTSBuilderSim.transactionType.Other);
            return new BuilderResourceCost[]
            {
                new BuilderResourceCost(RTSResource.gold, FixedPointNumber.Create(tier.GoldCost), categoryMetaData),
                new BuilderResourceCost(RTSResource.wood, FixedPointNumber.Create(tier.WoodCost), categoryMetaData),
            };
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            RTSBuilderObject expansion = builderSim.InstanceTable.GetBuildingByInstanceID(BuildingId);
            // Walls are updated after the clearing, so they are placed around the town including
            // the new land.
            builderSim.ClearExpansion(expansion);
            RTSWallBuilder.UpdateWalls(builderSim);
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
            writer.Write(BuildingId);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            ushort version = reader.ReadVersion(cVersion);
            // BuildingId is read only from version 1 onward; an earlier stream leaves it as it
            // was.
            if (version >= 1)
            {
                BuildingId = reader.ReadInt32();
            }
        }
    }
}
