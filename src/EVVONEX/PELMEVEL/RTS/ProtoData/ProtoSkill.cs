/*
 * Defines skill prototype data: a localized description, an ordered list of levels, a visibility
 * flag and an icon, all read from a binary stream. GetSkillLevel maps a progression step onto how
 * many of those levels are unlocked.
 */
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Localization;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName(ProtoDataCategories.Skills)]
    public sealed class ProtoSkill : ProtoBase
    {
        public LocalizedString Description = LocalizedString.Uninitialized;
        public List<ProtoSkillLevel> Levels = new List<ProtoSkillLevel>();
        public bool IsNotShown = false;
        public string Icon = string.Empty;
        

        public ProtoSkill()
        {
        }

        /// <summary>
        /// Returns the index of the first level whose required step exceeds progressionStep. With
        /// required steps 1, 3, 5 and progressionStep 3, it returns 2. If no level exceeds the step
        /// it returns Levels.Count, and with no levels it returns 0.
        /// </summary>
        public int GetSkillLevel(int progressionStep)
        {
            for (int i = 0; i < Levels.Count; ++i)
            {
                if (Levels[i].RequiredProgressionStep > progressionStep)
                {
                    return i;
                }
            }
            return Levels.Count;
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            Description.Load(reader);
            // The fields are read in this fixed order after the base data, so the stream must have
            // been written in the same order.
            reader.ReadList(Levels);
            IsNotShown = reader.ReadBoolean();
            Icon = reader.ReadString();
        }
    }
}
