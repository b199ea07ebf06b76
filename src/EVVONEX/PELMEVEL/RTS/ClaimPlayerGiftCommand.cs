/*
 * Builder command that claims a gift from another player, kept in the msgs_gifts session data
 * under msgId. The requirement check fails unless the gift is present. BuilderExecute processes
 * the gift and then removes its entry from the dictionary it read. Only the message id is saved
 * after the version.
 */
using System.IO;
using System.Collections.Generic;

using EVVONEX.Core;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class ClaimPlayerGiftCommand : BuilderUserCommand
	{
		public string msgId;
		private const ushort cVersion = 1;
		
		public ClaimPlayerGiftCommand()
		{
		}
		
		public ClaimPlayerGiftCommand (string msg) {
			msgId = msg;
		}
		
		protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
		{
			var gifts = builderSim.GetSessionData<Dictionary<string, object>>("msgs_gifts");
			if(gifts != null){
				Dictionary<string, object> gift =  null;
				gifts.TryGetValueAs(msgId, out gift);
				if(gift != null){
					return true;
				}
			}
			errors.ConditionallyAdd("Cannot find gift");
			return false;
		}
		
		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			var gifts = builderSim.GetSessionData<Dictionary<string, object>>("msgs_gifts");
			if(gifts != null){
				Dictionary<string, object> gift =  null;
				gifts.TryGetValueAs(msgId, out gift);
				// Execute repeats the lookup instead of relying on the earlier check, and does
				// nothing if the gift is not found.
				if(gift != null){
					builderSim.ProcessPlayerGiftMessage(gift, msgId);
					gifts.Remove(msgId);
				}
			}
		}
		
		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
		{
			base.Save(registry, writer);
			writer.Write(cVersion);
			writer.Write(msgId);
		}
		
		public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
		{
			base.Load(registry, reader);
			SerializationExtensions.ReadVersion(reader, cVersion);
			msgId = reader.ReadString();
		}
	}
}
