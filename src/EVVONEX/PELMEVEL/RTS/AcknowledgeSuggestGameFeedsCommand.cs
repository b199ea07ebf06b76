/*
 * Removes acknowledged entries from the quest manager's suggest-game-feed collection as a builder
 * command that can be saved and loaded. The requirements step checks that no more ids are
 * acknowledged than the collection holds. Execution removes each id in turn. Save and Load write a
 * version number followed by the id list.
 */
using System;
using System.IO;
using System.Collections.Generic;

using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Serialization;
using EVVONEX.Core;

namespace EVVONEX.PELMEVEL.RTS {
	public sealed class AcknowledgeSuggestGameFeedsCommand : BuilderUserCommand {
		public List<ProtoId> ProtoIds = null!;
		const ushort cVersion = 1;

		public AcknowledgeSuggestGameFeedsCommand(){}
		public AcknowledgeSuggestGameFeedsCommand(List<ProtoId> ids) {
			ProtoIds = ids;
		}

		protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null) {
			bool pass = true;
			// Only the counts are compared, not membership: holding 3 feeds and acknowledging 2
			// ids passes even if neither id is among them.
			if (builderSim.QuestManager.mSuggestGameFeeds.Count < ProtoIds.Count) {
				errors.ConditionallyAdd($"Too few SuggestGameFeeds. have {builderSim.QuestManager.mSuggestGameFeeds.Count} ack {ProtoIds.Count}");
				pass = false;
			}
			return pass;
		}
		protected override void BuilderExecute(RTSBuilderSim builderSim) {
			if (builderSim.RecentBuilderTaskCommandCompletions == null) {
				BFDebug.Assert("builderSim.RecentBuilderTaskCommandCompletions == null");
				return;
			}
			// Each listed id is removed from the collection one at a time, in list order.
			foreach (var protoId in ProtoIds) {
				builderSim.QuestManager.mSuggestGameFeeds.Remove(protoId);
			}
		}

		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer) {
			base.Save(registry, writer);
			writer.Write(cVersion);
			writer.WriteList<ProtoId>(ProtoIds);
		}

		public override void Load(SerializationTypeRegistry registry, BinaryReader reader) {
			base.Load(registry, reader);
			var version = reader.ReadVersion(cVersion);
			// Fields are read only when the stored version is at least 1, so any field added later
			// needs its own version check.
			if (version >= 1) {
				ProtoIds = reader.ReadList<ProtoId>();
			}
		}
	}
}
