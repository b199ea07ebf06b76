/*
 * Server-first command that renames the player and charges gems once the free renames are used up.
 * The requirement check rejects a generated-style name unless it is the player's own. GetCosts
 * decides whether a charge applies, and BuilderExecute sets the name, publishes social state and
 * counts the change. After the version, the name is the only field saved.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using static EVVONEX.PELMEVEL.RTS.ProtoData.RTSData;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class ChangeNameCommand : ServerFirstCommand
	{
		private BuilderResourceCost[] mCosts = null;
		private string mName = null;
		private const ushort cVersion = 1;
		
		public ChangeNameCommand()
		{
		}
		
		public ChangeNameCommand (string name) {
			mName = name;
		}

		/// <summary>
		/// The new name, which the server takes with the command.
		/// </summary>
		public string Name
		{
			get { return mName; }
		}
		
		protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
		{
			bool ret = true;
			
			// A name made of GeneratedNameString followed by digits, in any letter case, passes
			// only if it exactly equals the prefix plus this player's BFID; with a BFID of 42,
			// prefix+42 passes, while prefix+7 or prefix+42 with a different case fails with
			// "taken".
			if(Regex.IsMatch(mName, "(?i)^" + RTSData.ProtoGlobals.GeneratedNameString + "[0-9]*$")){
				if(!mName.Equals(RTSData.ProtoGlobals.GeneratedNameString + builderSim.BFID.ToString())){
					ret = false;
					errors.ConditionallyAdd("taken");
				}
			}
			
			return ret;
		}
		
		public override BuilderResourceCost[] GetCosts (RTSBuilderSim builderSim) {
			// No cost is returned while NumberOfNameChanges is at most NumFreeNameChanges; with
			// one free change, counts 0 and 1 are free and count 2 is charged NameChangeCost gems,
			// and that array is then cached.
			if(mCosts == null && builderSim.NumberOfNameChanges > RTSData.ProtoGlobals.NumFreeNameChanges){
				Dictionary<string, object> categoryMetaData = null;
				categoryMetaData = new Dictionary<string, object>();
				categoryMetaData.Add("category", RTSBuilderSim.transactionType.NameChange);
				mCosts = new BuilderResourceCost[]{
					new BuilderResourceCost(RTSResource.gems, RTSData.ProtoGlobals.NameChangeCost, categoryMetaData)
				};
			}
			return mCosts;
		}
		
		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			builderSim.Player.Name = mName;
			builderSim.PublishSocialState(false);
			builderSim.NumberOfNameChanges++;
		}
		
		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
		{
			base.Save(registry, writer);
			writer.Write(cVersion);
			writer.Write(mName);
		}
		
		public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
		{
			base.Load(registry, reader);
			SerializationExtensions.ReadVersion(reader, cVersion);
			mName = reader.ReadString();
		}
	}
}
