/*
 * Drops the oldest entries from the builder sim's recent task-completion list once the player has
 * processed them. The requirements step rejects a negative count and any count larger than the
 * list. That check keeps the RemoveRange in execution within the list's bounds. The count is the
 * only field saved, after the version number.
 */
using System;
using System.IO;
using System.Collections.Generic;

using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Serialization;
using EVVONEX.Core;

namespace EVVONEX.PELMEVEL.RTS {
	public sealed class AcknowledgeTaskCompletionsCommand : BuilderUserCommand {
		public int NumberProcessed;
		const ushort cVersion = 1;

		public AcknowledgeTaskCompletionsCommand(){}
		public AcknowledgeTaskCompletionsCommand(int numberProcessed) {
			NumberProcessed = numberProcessed;
		}

		protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null) {
			bool pass = true;
			// A negative count fails at once, before the list is looked at, and adds its own error
			// message.
			if (NumberProcessed < 0) {
				errors.ConditionallyAdd($"Invalid number of processed builder tasks ({NumberProcessed}).");
				return false;
			}
			// Example: with 3 recorded completions, NumberProcessed 4 fails here, while 3 passes.
			if (builderSim.RecentBuilderTaskCommandCompletions.Count < NumberProcessed) {
				errors.ConditionallyAdd($"Too few completed builder tasks.");
				pass = false;
			}
			return pass;
		}
		protected override void BuilderExecute(RTSBuilderSim builderSim) {
			if (builderSim.RecentBuilderTaskCommandCompletions == null) {
				BFDebug.Assert("builderSim.RecentBuilderTaskCommandCompletions == null");
				return;
			}
			// Entries are removed from the front: with 5 completions and NumberProcessed 2,
			// entries 0 and 1 go and the former entry 2 becomes entry 0.
			builderSim.RecentBuilderTaskCommandCompletions.RemoveRange(0, NumberProcessed);
		}

		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer) {
			base.Save(registry, writer);
			writer.Write(cVersion);
			// Written as a 7-bit encoded integer, so Load must read it back with the matching
			// 7-bit reader.
			writer.Write7BitEncodedInt32(NumberProcessed);
		}

		public override void Load(SerializationTypeRegistry registry, BinaryReader reader) {
			base.Load(registry, reader);
			var version = reader.ReadVersion(cVersion);
			if (version >= 1) {
				NumberProcessed = reader.Read7BitEncodedInt32();
			}
		}
	}
}
