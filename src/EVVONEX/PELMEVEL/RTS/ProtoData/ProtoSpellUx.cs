/*
 * Holds spell UX data. After the base proto data, Load reads a decor icon id and then the 3D
 * prefab string, in that order, and the prefab string starts empty.
 */
using System.IO;

using EVVONEX.Core.Localization;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName("spell_ux")]
    public sealed class ProtoSpellUx : ProtoBase
    {
        public string DecorIcon;
        public string Decor3DPrefab = string.Empty;

        public override void Load(BinaryReader reader)
        {
            base.Load(reader);
            DecorIcon = reader.ReadId();
            Decor3DPrefab = reader.ReadStringOrEmpty();
        }
    }
}
