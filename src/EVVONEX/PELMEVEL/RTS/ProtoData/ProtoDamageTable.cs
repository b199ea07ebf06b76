
/*
 * Defines the damage-matrix proto, which pairs one damage type with its keyword-to-modifier table.
 */
namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName("damage_matrix")]
    public sealed class ProtoDamageTable : ProtoBase
    {
        public ProtoDamageType DamageType;
        public DamageKeywordToModifierTable Damages = new DamageKeywordToModifierTable();

        public bool IsInvalid { get { return this.DamageType == null; } }

        public override void Load(System.IO.BinaryReader reader)
        {
            base.Load(reader);

            reader.ReadProtoRef(out DamageType);

            // When there is no damage type, nothing more is read for this record, so Damages stays
            // empty and writable.
            if (IsInvalid)
                return;

            Damages.Load(reader);
            Damages.IsReadOnly = true;
        }
    }
}
