/*
 * Defines the damage-category proto record: the base proto fields, then a localized display name,
 * loaded in that order from binary data.
 */
using EVVONEX.Core.Localization;
namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName("damage_categories")]
    public sealed class ProtoDamageCategory : ProtoBase
    {
        public LocalizedString DisplayName = LocalizedString.Uninitialized;

        public override void Load(System.IO.BinaryReader reader)
        {
            base.Load(reader);
            this.DisplayName.Load(reader);
        }
    }
}
