/*
 * A debug builder command that either adds to or sets the player's XP and logs the change as a
 * cheat. It then recomputes which battles are unlocked, so the unlocks follow the new XP.
 */
using System.IO;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class DebugModifyPlayerXpCommand : BuilderUserCommand
	{
		const ushort cVersion = 1;
		
		public int Amount;
		public ModifyOperation Mode;

		public DebugModifyPlayerXpCommand()
		{
		}

		public DebugModifyPlayerXpCommand(int amount)
			: this(amount, ModifyOperation.Add)
		{
		}

		public DebugModifyPlayerXpCommand(int amount, ModifyOperation mode)
		{
			// Negative amounts are clamped to 0, so -50 becomes 0. The clamp applies only through
			// this constructor, not to a value read by Load.
			Amount = amount < 0 ? 0 : amount;
			Mode = mode;
		}

		protected override void BuilderExecute(RTSBuilderSim builderSim)
		{
			CheatStat.ForBuilder("ModifyPlayerXp", Mode.ToString(), Amount).Log(builderSim);

			// A Mode other than Add or Set changes no XP, but the unlocked battles are still
			// refreshed.
			switch (Mode)
			{
				case ModifyOperation.Add:
					builderSim.AddPlayerXp(Amount);
					break;
				case ModifyOperation.Set:
					builderSim.DebugSetPlayerXP(Amount);
					break;
			}

			builderSim.UpdateUnlockedBattles();
		}

		public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
		{
			base.Save(registry, writer);
			writer.Write(cVersion);
			writer.Write(Amount);
			writer.Write((int)Mode);
		}

		public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
		{
			base.Load(registry, reader);
			ushort version = reader.ReadVersion(cVersion);

			if (version >= 1)
			{
				Amount = reader.ReadInt32();
				Mode = (ModifyOperation)reader.ReadInt32();
			}
		}
	}
}
