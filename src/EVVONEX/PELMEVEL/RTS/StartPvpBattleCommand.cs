/*
 * Starts a battle against the opponent held in the sim's populated PvP node and marks it as
 * revenge when IsAvenge is set. The requirement check guards the node and its builder data.
 * BuilderExecute wraps that data in OpponentBuilderData, adds the sim's army, starts the battle
 * and then rolls its loot. Only IsAvenge is serialized, and the opponent is read from the sim when
 * the command executes.
 */
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Generates the battle against the player-versus-player opponent the town has been given
    /// (its populated PvP node).
    /// </summary>
    public sealed class StartPvpBattleCommand : BuilderUserCommand
    {
        private const ushort cVersion = 1;

        /// <summary>
        /// The battle avenges an attack on this town.
        /// </summary>
        public bool IsAvenge;

        public StartPvpBattleCommand()
        {
        }

        public StartPvpBattleCommand(bool isAvenge)
        {
            IsAvenge = isAvenge;
        }

        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            // Both checks are needed because BuilderExecute reads node.BuilderData directly.
            if (builderSim.PopulatedPVPNode == null || builderSim.PopulatedPVPNode.BuilderData == null)
            {
                errors.ConditionallyAdd("No PvP opponent to attack.", true);
                return false;
            }

            return true;
        }

        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            RTSPvpNodeData node = builderSim.PopulatedPVPNode;
            builderSim.StartPvpBattle(GeneratedBattle.CreatePvp(builderSim, node, new OpponentBuilderData(node.BuilderData), builderSim.Army, 0, true, IsAvenge));
            // Loot is rolled after the battle has started, on the sim's GeneratedBattle.
            GeneratedBattle.RollLoot(builderSim, builderSim.GeneratedBattle);
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);
            writer.Write(cVersion);
            writer.Write(IsAvenge);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);
            reader.ReadVersion(cVersion);
            IsAvenge = reader.ReadBoolean();
        }
    }
}
