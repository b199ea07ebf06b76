/*
 * A builder command that marks the multiplayer tutorial done and tells the quest system. It
 * refuses to run once the flag is set, so it succeeds at most once per town.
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
    /// Runs the multiplayer tutorial (the just-in-time FTUE of the first match search) once.
    /// </summary>
    public sealed class RunMultiplayerJittCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        public RunMultiplayerJittCommand() { }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            // Once HasDoneMultiplayerJitt is true every later run is refused; errors defaults to
            // null when the caller passes none.
            if (builderSim.QuestManager.HasDoneMultiplayerJitt)
            {
                errors.ConditionallyAdd("Multiplayer tutorial already run.");
                return false;
            }

            return true;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            // The flag is set before the event fires, so quest handlers reacting to the event
            // already see the tutorial as done.
            builderSim.QuestManager.HasDoneMultiplayerJitt = true;
            builderSim.QuestManager.OnEventFired(new EventDescription("jitt", "multiplayer", string.Empty, string.Empty));
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            // Only a version follows the base data, because the command has no fields of its own.
            writer.Write(cVersion);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            reader.ReadVersion(cVersion);
        }
    }
}
