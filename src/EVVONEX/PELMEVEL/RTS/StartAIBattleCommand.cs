using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;
using EVVONEX.Core.Math;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// <para>Clears an AI battle and forces it to be in a scout location in the next group of battles.</para>
    /// </summary>
    public sealed class StartAIBattleCommand : BuilderUserCommand
    {
        //--------------------------------------------------------------------
        // Version History
        //
        // 3 - removed quest and costs
        // 2 - removed mLootId
        //--------------------------------------------------------------------

        public ProtoData.ProtoId Quest;

        const ushort cVersion = 3;

        /// <summary>
        /// <para>For use by the serialization system.
        /// </para>
        /// </summary>
        public StartAIBattleCommand()
        {
        }

        /// <summary>
        /// <para>Test the current game state and determine if the command can be properly executed.</para>
        /// </summary>
        protected override bool BuilderRequirementsMet(RTSBuilderSim builderSim, List<string> errors = null, List<string> requirementErrors = null)
        {
            bool result = true;

            return result;
        }

        /// <summary>
        /// <para>Updates the god powers from the temple and generates the AI battle for the quest.
        /// </para>
        /// </summary>
        protected override void BuilderExecute(RTSBuilderSim builderSim)
        {
            RTSBuilderObject building = builderSim.InstanceTable.GetBuildingByInstanceID(builderSim.AssociatedTemple);
            ProtoBuilding protoBuilding = null;
            if (building != null)
            {
                protoBuilding = building.ProtoBuilding;
            }
            builderSim.UpdateGodPowersFromTemple(protoBuilding);

            // God powers must be updated before the battle is generated, so the battle uses the
            // current temple.
            builderSim.GenerateAIBattle(Quest);
        }

        public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            base.Save(registry, writer);

            writer.Write(cVersion);
            // Quest is written as a ProtoId; records at version 3 and later read it back in this
            // form.
            writer.Write(Quest);
        }

        public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            base.Load(registry, reader);

            ushort version = reader.ReadVersion(cVersion);

            // Versions 2 and older store a string in this place; it is read and dropped, and Quest
            // stays at its default.
            if (version <= 2)
            {
                reader.ReadString();
            }
            if (version >=3)
            {
                Quest = reader.Read(default(ProtoData.ProtoId));
            }
        }
    }
}
