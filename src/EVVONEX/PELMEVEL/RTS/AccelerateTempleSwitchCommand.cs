/*
 * Prices and performs skipping the wait on a temple switch. GetCosts charges gems for the time
 * left on the building's current task plus the time left on the sim's temple-switch cooldown.
 * BuilderExecute brings that task up to the current real time and clears the cooldown. BuildingId
 * is the only per-command state, and Save and Load write and read it.
 */
using System;
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
    public sealed class AccelerateTempleSwitchCommand : BuilderUserCommand
    {

        #region Data

        /// <summary>
        /// Instance id of the building whose task is hurried; -1 until set, and still -1 after
        /// loading data older than version 2.
        /// </summary>
        public int BuildingId = -1;

        #endregion

        #region Error Strings

        public const string cTempleCurrentlyBusy = "Citizens are working here, can't switch Gods";
        public const string cBuilderSimNotSet = "Builder Sim Not Set";

        #endregion

        #region Construction / Destruction

        public AccelerateTempleSwitchCommand() : base() { }

        #endregion
        /// <summary>
        /// Gets an array of primary costs for this command.
        /// </summary>
        /// <returns>Array of primary costs for this command.</returns>
        /// <param name="builderSim">Builder sim.</param>
        public override BuilderResourceCost[] GetCosts(RTSBuilderSim builderSim)
        {
            RTSBuilderObject b = builderSim.InstanceTable.GetBuildingByInstanceID(BuildingId);
            FixedPointNumber cost = FixedPointNumber.Zero;

            // A missing or idle building adds nothing here; if there is also no active cooldown,
            // the result is a single gems cost of zero.
            if (b != null && b.IsBusy)
            {
                cost += builderSim.GetPremiumCostForTime(EVVONEX.Core.Time.TimeUtils.ToFixedPointNumber(b.TaskTimeRemaining), RTSBuilderSim.CostForTime.GodSwitch);
            }

            // Cooldown part: if the next allowed switch is 90 seconds away, the premium for 90
            // seconds of GodSwitch time is added on top of any task premium.
            if (builderSim.NextAllowedTempleSwitch > builderSim.Now)
            {
                FixedPointNumber timeNotSwitched =
                    FixedPointNumber.Max (EVVONEX.Core.Time.TimeUtils.ToFixedPointNumber(builderSim.NextAllowedTempleSwitch - builderSim.Now), FixedPointNumber.Zero);
                cost += builderSim.GetPremiumCostForTime(timeNotSwitched, RTSBuilderSim.CostForTime.GodSwitch);
            }

            return new BuilderResourceCost[] { new BuilderResourceCost(RTSResource.gems, cost) };
        }

        /// <summary>
        /// Override for perform the command logic.
        /// </summary>
        /// <param name="builderSim">The builder sim to operate on.</param>
        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            RTSBuilderObject toFinish = builderSim.InstanceTable.GetBuildingByInstanceID(BuildingId);
            // A missing building or one with no task is tolerated here. GetCosts likewise
            // skips a missing building.
            if (toFinish != null && toFinish.TaskCommand != null)
            {
                RTSBuildingTaskCommand command = toFinish.TaskCommand;
                builderSim.UpdateCommandToCurrentRealTime(command);
            }

            // DateTime.MinValue is earlier than any Now, so afterwards the cooldown test in
            // GetCosts adds nothing and the cooldown check in SwitchTempleCommand's requirements
            // passes.
            builderSim.NextAllowedTempleSwitch = DateTime.MinValue;
        }

        #region Serialization

        const ushort cVersion = 2;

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
            // BuildingId is only present from version 2 on, so an older stream leaves it at its
            // default of -1.
            if (version >= 2)
            {
                BuildingId = reader.ReadInt32();
            }
        }

        #endregion
    }
}
