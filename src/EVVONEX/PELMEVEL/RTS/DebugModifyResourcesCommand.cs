/*
 * A debug builder command that adds to or sets one resource. BuilderExecute works out a target
 * amount, clamps it at zero and, unless IgnoreCaps is set, at the resource's cap. It then applies
 * the difference from the current amount through AddResource as a debug transaction, raises a
 * collected-resources event, and records a gem purchase stat for gems.
 */
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class DebugModifyResourcesCommand : BuilderUserCommand
	{
		const ushort cVersion = 1;
		
		public RTSResource Resource;
		public FixedPointNumber Amount;
		public ModifyOperation Mode;
		public bool IgnoreCaps;

		public DebugModifyResourcesCommand()
		{
		}

		public DebugModifyResourcesCommand(RTSResource resource, FixedPointNumber amount)
			: this(resource, amount, ModifyOperation.Add, false)
		{
		}

		public DebugModifyResourcesCommand(RTSResource resource, FixedPointNumber amount, ModifyOperation mode, bool ignoreCaps)
		{
			Resource = resource;
			Amount = amount;
			Mode = mode;
			IgnoreCaps = ignoreCaps;
		}

		protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
		{
			bool met = true;

			// The resource is narrowed to a byte and must lie in 0 to 12. A byte is never
			// negative, so only the upper bound can fail.
			int byteResource = (byte)Resource;
			if (byteResource < 0 || byteResource >= 13)
			{
				errors.ConditionallyAdd("Invalid ResourceType.", true);
				met = false;
			}
			
			return met;
		}

		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			// Set uses Amount as the target directly. Add builds on the current amount: for
			// example, a current 100 plus an Amount of -30 gives 70.
			FixedPointNumber newAmount = Amount;
			switch (Mode)
			{
				case ModifyOperation.Add:
					newAmount = builderSim.GetResourceAmount(Resource) + Amount;
					break;
				case ModifyOperation.Set:
					break;
			}

			if (newAmount < FixedPointNumber.Zero)
				newAmount = FixedPointNumber.Zero;

			if (!IgnoreCaps)
			{
				FixedPointNumber resourceCap = builderSim.GetResourceCap(Resource);

				// For example, with a cap of 500 a target of 700 becomes 500.
				newAmount = FixedPointNumber.Min(resourceCap, newAmount);
			}

			if (newAmount > (FixedPointNumber)int.MaxValue)
				BFDebug.Assert("Hitting max int for resources debug. Tell Sam.");

			CheatStat.ForBuilder("ModifyResources", Resource.ToString(), (double) newAmount).Log(builderSim);

			FixedPointNumber oldAmount = builderSim.GetResourceAmount(Resource);
			// AddResource receives a delta, not the target. A current 70 and a target of 500 give
			// +430, and a Set to a lower value gives a negative delta.
			FixedPointNumber delta = newAmount - oldAmount;

			var transactionInfo = new Dictionary<string, object>();
			transactionInfo.Add("category", RTSBuilderSim.transactionType.Debug);
				
			builderSim.AddResource(Resource, delta, transactionInfo, false);
			// The event and the gem stat use the requested Amount, not the delta that was actually
			// applied.
			RTSBuilderEvents.SimEventResourcesCollected(builderSim, -1, ProtoId.Null, Amount.ToInt(), 0);

			if (Resource == RTSResource.gems)
			{
				builderSim.SimStats.StoreGemPurchase(Amount.ToInt());
			}
		}

		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
		{
			base.Save(registry, writer);
			writer.Write(cVersion);
			writer.Write((int)((byte)Resource));
			writer.Write<FixedPointNumber>(Amount);
			writer.Write((int)Mode);
			writer.Write(IgnoreCaps);
		}

		public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
		{
			base.Load(registry, reader);
			ushort version = reader.ReadVersion(cVersion);

			if (version >= 1)
			{
				Resource = (RTSResource)((byte)reader.ReadInt32());
				Amount = reader.Read<FixedPointNumber>();
				Mode = (ModifyOperation)reader.ReadInt32();
				IgnoreCaps = reader.ReadBoolean();
			}
		}
	}
}
