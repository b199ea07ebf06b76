/*
 * Server-first command that claims the gift attached to one mail message. GetFetchData maps the
 * mail session-data name to the message id. BuilderExecute reads that mail from session data and
 * passes the gift found under msgId to ProcessMailGiftMessage. Only the message id is saved.
 */
using System.IO;
using System.Collections.Generic;

using EVVONEX.Core;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class ClaimMailGiftCommand : ServerFirstCommand
	{
		private const string MAILFROMSESSIONDATA = "msgs_mail";

		public string msgId;
		
		private const ushort cVersion = 1;
		
		public ClaimMailGiftCommand()
		{
		}
		
		public ClaimMailGiftCommand (string msg) {
			msgId = msg;
		}
		
		public override Dictionary<string, object> GetFetchData(RTSSimulation sim){
			return new Dictionary<string, object>(){{MAILFROMSESSIONDATA, msgId}};
		}
		
		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			var mail = builderSim.GetSessionData<Dictionary<string, object> >(MAILFROMSESSIONDATA, true);
			if(mail != null){
				Dictionary<string, object> gift =  null;
				// If msgId is absent, gift stays null and is still passed on along with the id.
				mail.TryGetValueAs(msgId, out gift);
				builderSim.ProcessMailGiftMessage(gift, msgId);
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
