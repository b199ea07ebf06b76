/*
 * Builder command that publishes the player's PvP state, allowed only once the quest manager
 * reports the FTUE complete. BuilderExecute calls PublishPvpState and then clears the undo cache;
 * only the version is saved after the base data.
 */
using System.IO;
using System.Collections.Generic;

using EVVONEX.Core;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class UpdatePVPStateCommand : BuilderUserCommand
	{
		private const ushort cVersion = 1;
		
		public UpdatePVPStateCommand()
		{
		}
		
		protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
		{
			bool ret = true;
			// IsFTUEComplete is the only requirement; until it is true, the command fails with an
			// error.
			if(!builderSim.QuestManager.IsFTUEComplete){
				errors.ConditionallyAdd("FTUE is not complete");
				ret = false;
			}
			
			return ret;
		}
		
		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			builderSim.PublishPvpState(false, false);
			builderSim.ClearUndoCache();
		}
		
		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
		{
			base.Save(registry, writer);
			writer.Write(cVersion);
		}
		
		public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
		{
			base.Load(registry, reader);
			SerializationExtensions.ReadVersion(reader, cVersion);
		}
	}
}
