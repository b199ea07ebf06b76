/*
 * Skill effect that names a source ability whose effects are to be copied, along with a set of bit
 * flags stored beside it. The source is held as a ProtoId and resolved lazily through its Proto.
 */
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Collections;
using EVVONEX.PELMEVEL.RTS;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoSkillEffectCopyAbilityEffects : ProtoSkillAbilityEffect
    {
        public ProtoId SourceAbilityId = ProtoId.Null;
        public BitVector32 DynamicAbilityEffectFlags;

        #region GameData Globals

        public ProtoAbility SourceAbility
        {
            // Casts the resolved prototype to ProtoAbility, so the id must refer to an ability.
            get { return (ProtoAbility)SourceAbilityId.Proto; }
        }

        public List<ProtoAbilityEffect> SourceAbilityEffects
        {
            // Yields null instead of resolving when no source ability is set, so callers must
            // handle a null list.
            get { return (SourceAbilityId.IsNotNull) ? SourceAbility.Effects : null; }
        }
        #endregion

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);
            writer.Write(SourceAbilityId);
            writer.Write(DynamicAbilityEffectFlags);
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            SourceAbilityId = reader.Read(default(ProtoId));
            // Read order mirrors Save: the base data, then the id, then the flags.
            DynamicAbilityEffectFlags = reader.Read(new BitVector32());
        }
    }
}
