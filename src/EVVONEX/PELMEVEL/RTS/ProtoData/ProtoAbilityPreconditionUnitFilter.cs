/*
 * Precondition that checks the acting unit's own team and prototype tags rather than its
 * surroundings. The team must match unless no team was specified, every required tag must be
 * present, and no exclusion tag may be.
 */
using System.IO;
using EVVONEX.Core.Collections;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    public sealed class ProtoAbilityPreconditionUnitFilter : ProtoAbilityPrecondition
    {
        public Team TeamToAddTo;

        public bool TeamToAddToSpecified;

        public BitVector64 Tags;

        public BitVector64 ExclusionTags;

        /// <summary>
        /// TeamToAddToSpecified is written last, after the tag vectors, and Load mirrors that
        /// order.
        /// </summary>
        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);

            writer.Write7BitEncodedInt32((int)TeamToAddTo);
            writer.Write<BitVector64>(Tags);
            writer.Write<BitVector64>(ExclusionTags);
            writer.Write(TeamToAddToSpecified);
        }

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);

            TeamToAddTo = (Team)reader.Read7BitEncodedInt32();
            Tags = reader.Read<BitVector64>();
            ExclusionTags = reader.Read<BitVector64>();
            TeamToAddToSpecified = reader.ReadBoolean();
        }

        public override bool PreconditionMet(RTSBattleObject unit, RTSBattleSim sim)
        {
            if (unit.Team == TeamToAddTo || !TeamToAddToSpecified)
            {
                // With empty Tags this test passes, because the And result is empty too.
                if (unit.ProtoUnit.Tags.And(Tags) == Tags)
                {
                    if (unit.ProtoUnit.Tags.And(ExclusionTags).IsAllClear)
                        return true;
                }
            }
            return false;
        }
    }
}
