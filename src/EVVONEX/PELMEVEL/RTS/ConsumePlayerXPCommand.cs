/*
 * Moves the pending battle experience from XPGained into the player's total through AddPlayerXp.
 * The requirement refuses when nothing above zero is pending, and only the base data and a version
 * are streamed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Adds the experience a battle gained (held in XPGained until the results were shown) to
    /// the player, with its rank rewards.
    /// </summary>
    public sealed class ConsumePlayerXPCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        public ConsumePlayerXPCommand() { }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            // A value of zero or below counts as nothing pending.
            if (!builderSim.XPGained.IsGreaterThanZero)
            {
                errors.ConditionallyAdd("No experience to add.");
                return false;
            }

            return true;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            // XPGained is zeroed before AddPlayerXp runs, so a repeated command fails the
            // requirement instead of adding the same experience twice.
            int xp = builderSim.XPGained.ToInt();
            builderSim.XPGained = FixedPointNumber.Zero;
            builderSim.AddPlayerXp(xp);
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            reader.ReadVersion(cVersion);
        }
    }
}
