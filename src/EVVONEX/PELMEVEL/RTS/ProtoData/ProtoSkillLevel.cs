/*
 * Describes one level of a skill: its number, a description, the progression step that unlocks it,
 * and its effects. It writes and reads these fields in one fixed order. ParentSkillId is not part
 * of the stream.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using EVVONEX.Core.Localization;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoSkillLevel : IStreamSerializable
    {

        public int Level;
        /// <summary>
        /// The default of 1 is the step that ProtoSkill.GetSkillLevel compares against when this is
        /// not overwritten.
        /// </summary>
        public int RequiredProgressionStep = 1;
        public string Description = string.Empty;
        public List<ProtoSkillEffect> Effects = new List<ProtoSkillEffect>();

        public ProtoId ParentSkillId = ProtoId.Null;

        public void Save(BinaryWriter writer)
        {
            // The stream order is Level, Description, RequiredProgressionStep, Effects, which
            // differs from the declaration order. Load must keep the same sequence.
            writer.WritePositiveInt32(Level);

            writer.WriteStringOrEmpty(Description);
            writer.WritePositiveInt32(RequiredProgressionStep);
            writer.WriteList(Effects);
        }

        public void Load(BinaryReader reader)
        {
            Level = reader.ReadPositiveInt32();
            Description = reader.ReadStringOrEmpty();
            RequiredProgressionStep = reader.ReadPositiveInt32();
            // Each effect is built through the ProtoSkillEffect.Create factory, which lets the
            // list hold derived effect types.
            reader.ReadList(ProtoSkillEffect.Create, Effects);

        }
    }
}
